/*
 * Models the CheckDatabaseIntegrityTask element of a Biml tree as a task node that holds a
 * connection reference, four scalar settings and a list of database name strings. ParseAttribute
 * reads the scalar settings directly. The ConnectionName attribute is only recorded as an unbound
 * reference until BindReference resolves it from a symbol table, and ParseChild fills Databases
 * from a child element. The same properties go back out as Biml text, per-property XML, JSON and
 * GetPropertyValue results, and are copied either by DuplicateHusk followed by DuplicateInto or by
 * MergeFrom. Most overrides also call their base version so inherited task properties are
 * processed too.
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
    public partial class AstCheckDatabaseIntegrityTaskNode : AstTaskNode
    {
        /// <summary>
        /// Holds the resolved connection node, not its name; the ConnectionName text only becomes
        /// this value once BindReference finds it in the symbol table.
        /// </summary>
        private AstConnectionBaseNode _connection;
        /// <summary>
        /// Each backing field has a paired counter that is touched only by being passed by ref to
        /// SetValue or SetReference together with that field.
        /// </summary>
        private int _connectionSetCount;
        private MaintenancePlanDatabaseSelectionMode _databaseSelectionMode;
        private int _databaseSelectionModeSetCount;
        private bool _ignoreDatabasesInNotOnlineState;
        private int _ignoreDatabasesInNotOnlineStateSetCount;
        private bool _includeIndexes;
        private int _includeIndexesSetCount;
        /// <summary>
        /// A plain int with no range check in this class; 0 is both the field's initial value and
        /// the default passed when emitting Biml and JSON.
        /// </summary>
        private int _serverVersion;
        private int _serverVersionSetCount;
        /// <summary>
        /// Created once in the constructor and never reassigned; Databases has no setter, so
        /// parsing, duplication and merging all change this one list in place.
        /// </summary>
        private List<string> _databases;

        public AstCheckDatabaseIntegrityTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _databases = new List<string>();
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference receives the property name and its counter; OnConnectionChanged
                // then runs after every assignment, including null from ForceNull and values
                // written by BindReference, DuplicateInto and MergeFrom.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("DatabaseSelectionMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode
        {
            get { return _databaseSelectionMode; }
            set { SetValue(ref _databaseSelectionMode, value, "DatabaseSelectionMode", ref _databaseSelectionModeSetCount); }
        }

        [AstXNameBinding("IgnoreDatabasesInNotOnlineState", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IgnoreDatabasesInNotOnlineState
        {
            get { return _ignoreDatabasesInNotOnlineState; }
            set { SetValue(ref _ignoreDatabasesInNotOnlineState, value, "IgnoreDatabasesInNotOnlineState", ref _ignoreDatabasesInNotOnlineStateSetCount); }
        }

        [AstXNameBinding("IncludeIndexes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IncludeIndexes
        {
            get { return _includeIndexes; }
            set { SetValue(ref _includeIndexes, value, "IncludeIndexes", ref _includeIndexesSetCount); }
        }

        [AstXNameBinding("ServerVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ServerVersion
        {
            get { return _serverVersion; }
            set { SetValue(ref _serverVersion, value, "ServerVersion", ref _serverVersionSetCount); }
        }

        /// <summary>
        /// Items use the element name "Databas", the same item name passed to EmitValueList and
        /// EmitValueListXml, while ParseChild matches the wrapping element "Databases".
        /// </summary>
        [AstXNameBinding("Databas", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Databases
        {
            get { return _databases; }
        }

        /// <summary>
        /// `new` hides the base class static of the same name; the text returned is this class's
        /// own name, not the schema element name from GetSchemaLocalName.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCheckDatabaseIntegrityTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "CheckDatabaseIntegrityTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The connection is not looked up here; it is recorded under the property name
            // "Connection", the same name BindReference later matches to resolve it.
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "DatabaseSelectionMode")
            {
                // Each recognised attribute returns early; any unmatched attribute falls through
                // to base.ParseAttribute, so inherited task attributes are still parsed.
                ParseAttributeValue<MaintenancePlanDatabaseSelectionMode>(attribute, "DatabaseSelectionMode", value => DatabaseSelectionMode = value);
                return;
            }

            if (attribute.Name == "IgnoreDatabasesInNotOnlineState")
            {
                ParseAttributeValue<bool>(attribute, "IgnoreDatabasesInNotOnlineState", value => IgnoreDatabasesInNotOnlineState = value);
                return;
            }

            if (attribute.Name == "IncludeIndexes")
            {
                ParseAttributeValue<bool>(attribute, "IncludeIndexes", value => IncludeIndexes = value);
                return;
            }

            if (attribute.Name == "ServerVersion")
            {
                ParseAttributeValue<int>(attribute, "ServerVersion", value => ServerVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Databases", context))
            {
                // ParseValueList receives the existing list, since Databases has no setter through
                // which a new list could be assigned.
                ParseValueList(child, Databases);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                // When the name is not found, the lookup gives null and Connection is left
                // unchanged; control then reaches base.BindReference with the same arguments.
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
            if (propertyName == "Connection")
            {
                // base.ForceNull still runs afterwards for every property name, including
                // "Connection".
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            // The defaults passed are the values a new node already holds, since the constructor
            // sets none of these fields: the enum's zero value, false, false and 0.
            EmitAttribute(builder, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            EmitAttribute(builder, "IgnoreDatabasesInNotOnlineState", IgnoreDatabasesInNotOnlineState, default(bool));
            EmitAttribute(builder, "IncludeIndexes", IncludeIndexes, default(bool));
            EmitAttribute(builder, "ServerVersion", ServerVersion, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The Emit call sits before || so that it always runs; with the operands swapped, a
            // true result from the base would short-circuit and drop the Databases element.
            hasChildren = EmitValueList(builder, indentCount, "Databases", "Databas", Databases) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // One name in Databases is enough to make this true, whatever the base reports; an
            // empty list defers entirely to the base.
            return Databases.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Nothing is added here, because Connection is a reference rather than an owned node
            // and Databases holds strings.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names are copied; every property stays at its initial value
            // until DuplicateInto fills it.
            return new AstCheckDatabaseIntegrityTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // base.DuplicateInto runs before the type check, so inherited properties have already
            // been copied into targetItem by the time a wrong-typed target raises
            // ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCheckDatabaseIntegrityTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Connection goes through DuplicateReference with duplicateMapping instead of being
            // assigned directly, while the scalar values are copied as they are.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.DatabaseSelectionMode = DatabaseSelectionMode;
            result.IgnoreDatabasesInNotOnlineState = IgnoreDatabasesInNotOnlineState;
            result.IncludeIndexes = IncludeIndexes;
            result.ServerVersion = ServerVersion;
            // The target's list is cleared and refilled, keeping its own instance; the strings are
            // shared, which is harmless because strings are immutable.
            result.Databases.Clear();
            result.Databases.AddRange(Databases);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a frameworkItem of another type throws InvalidCastException here,
            // after base.MergeFrom has already run.
            var node = (AstCheckDatabaseIntegrityTaskNode)frameworkItem;
            // Every property is overwritten from node, defaults included, so merging from a fresh
            // node resets Connection to null and ServerVersion to 0.
            Connection = node.Connection;
            DatabaseSelectionMode = node.DatabaseSelectionMode;
            IgnoreDatabasesInNotOnlineState = node.IgnoreDatabasesInNotOnlineState;
            IncludeIndexes = node.IncludeIndexes;
            ServerVersion = node.ServerVersion;
            Databases.Clear();
            Databases.AddRange(node.Databases);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each helper receives the requested propertyName together with its own property and
            // XML names, which are the same names ParseAttribute and ParseChild read.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "DatabaseSelectionMode", DatabaseSelectionMode);
            EmitAttributeXml(propertyName, "IgnoreDatabasesInNotOnlineState", IgnoreDatabasesInNotOnlineState);
            EmitAttributeXml(propertyName, "IncludeIndexes", IncludeIndexes);
            EmitAttributeXml(propertyName, "ServerVersion", ServerVersion);
            EmitValueListXml(propertyName, "Databases", "Databas", Databases);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "DatabaseSelectionMode":
                    return DatabaseSelectionMode;
                case "IgnoreDatabasesInNotOnlineState":
                    return IgnoreDatabasesInNotOnlineState;
                case "IncludeIndexes":
                    return IncludeIndexes;
                case "ServerVersion":
                    return ServerVersion;
                case "Databases":
                    // Returns the live list, not a copy, so a caller that modifies it changes this
                    // node; the value-type properties come back boxed.
                    return Databases;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is passed by ref through every append in turn so each helper can
            // update it for the next; the reference append takes includeNullValues but not
            // includeDefaultValues.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IgnoreDatabasesInNotOnlineState", IgnoreDatabasesInNotOnlineState, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IncludeIndexes", IncludeIndexes, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ServerVersion", ServerVersion, default(int));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Databases", Databases);
        }

        public override bool StructureEquals(object value)
        {
            // `as` accepts this class or a subclass; a null or unrelated value returns false
            // before base.StructureEquals is ever called.
            var node = value as AstCheckDatabaseIntegrityTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Databases is compared in order, so ["a","b"] and ["b","a"] are unequal; Connection
            // uses ReferenceStructureEquals while the scalars use object.Equals on boxed values.
            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DatabaseSelectionMode, node.DatabaseSelectionMode)
                && Equals(IgnoreDatabasesInNotOnlineState, node.IgnoreDatabasesInNotOnlineState)
                && Equals(IncludeIndexes, node.IncludeIndexes)
                && Equals(ServerVersion, node.ServerVersion)
                && System.Linq.Enumerable.SequenceEqual(Databases, node.Databases);
        }
    }
}
