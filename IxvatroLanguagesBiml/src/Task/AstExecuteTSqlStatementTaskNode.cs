/*
 * Models an Execute T-SQL Statement task node: a connection reference plus three plain settings,
 * the statement text, a server version and a timeout, all read from attributes of the
 * ExecuteTSqlStatementTask element. Plain values are parsed straight into their properties.
 * ConnectionName is queued as an unbound reference that BindReference resolves through the symbol
 * table. The other overrides carry the same four values through Biml text, XML, JSON, duplication,
 * merging and structural comparison. There are no child elements, so no child parsing or
 * validation is added here.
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
    public partial class AstExecuteTSqlStatementTaskNode : AstTaskNode
    {
        /// <summary>
        /// Resolved by BindReference from the ConnectionName attribute and assigned through
        /// SetReference, unlike the three plain values below, which use SetValue.
        /// </summary>
        private AstConnectionBaseNode _connection;
        /// <summary>
        /// Each int counter is passed by ref with its field to the setter helper; no other code
        /// here uses them.
        /// </summary>
        private int _connectionSetCount;
        private int _serverVersion;
        private int _serverVersionSetCount;
        private string _sqlStatement;
        private int _sqlStatementSetCount;
        /// <summary>
        /// Timeout is stored as a plain int; 0 is both its value before any set and the default
        /// passed when emitting Biml and JSON.
        /// </summary>
        private int _timeout;
        private int _timeoutSetCount;

        public AstExecuteTSqlStatementTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // OnConnectionChanged runs after every assignment, including the null set through
                // ForceNull.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("ServerVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ServerVersion
        {
            get { return _serverVersion; }
            set { SetValue(ref _serverVersion, value, "ServerVersion", ref _serverVersionSetCount); }
        }

        [AstXNameBinding("SqlStatement", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SqlStatement
        {
            get { return _sqlStatement; }
            set { SetValue(ref _sqlStatement, value, "SqlStatement", ref _sqlStatementSetCount); }
        }

        [AstXNameBinding("Timeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Timeout
        {
            get { return _timeout; }
            set { SetValue(ref _timeout, value, "Timeout", ref _timeoutSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstExecuteTSqlStatementTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ExecuteTSqlStatementTask";
        }

        /// <summary>
        /// Four attribute names are handled here, each returning once it is stored or queued;
        /// anything else is passed to base.ParseAttribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // Queued under "Connection", the key BindReference checks, instead of being looked
                // up now.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "ServerVersion")
            {
                ParseAttributeValue<int>(attribute, "ServerVersion", value => ServerVersion = value);
                return;
            }

            if (attribute.Name == "SqlStatement")
            {
                ParseAttributeValue<string>(attribute, "SqlStatement", value => SqlStatement = value);
                return;
            }

            if (attribute.Name == "Timeout")
            {
                // The attribute text is converted to int by ParseAttributeValue and stored through
                // the Timeout setter so SetValue runs.
                ParseAttributeValue<int>(attribute, "Timeout", value => Timeout = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Assigns the connection only when the lookup finds an AstConnectionBaseNode; a null
        /// result or any other property name goes to the base class, whose result is returned.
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

        /// <summary>
        /// Clears Connection for that name; base.ForceNull is called in every case afterward.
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
        /// Writes base attributes, then ConnectionName, ServerVersion, SqlStatement and Timeout in
        /// that order, passing 0 as the default for the int values and null for the statement.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "ServerVersion", ServerVersion, default(int));
            EmitAttribute(builder, "SqlStatement", SqlStatement, null);
            EmitAttribute(builder, "Timeout", Timeout, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // New empty node under the given parent with only the XmlMapping names copied;
            // DuplicateInto supplies the four values.
            return new AstExecuteTSqlStatementTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base part is copied before the target's type is checked; a wrong type throws
            // ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstExecuteTSqlStatementTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Only the connection goes through DuplicateReference with the mapping; the statement,
            // version and timeout are copied as plain values.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.ServerVersion = ServerVersion;
            result.SqlStatement = SqlStatement;
            result.Timeout = Timeout;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The cast throws InvalidCastException for another node type; all four values then
            // overwrite this node's, even when the incoming ones are null or 0.
            var node = (AstExecuteTSqlStatementTaskNode)frameworkItem;
            Connection = node.Connection;
            ServerVersion = node.ServerVersion;
            SqlStatement = node.SqlStatement;
            Timeout = node.Timeout;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The connection is emitted with both its property name and its attribute name
            // ConnectionName; the other three use one name for both.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "ServerVersion", ServerVersion);
            EmitAttributeXml(propertyName, "SqlStatement", SqlStatement);
            EmitAttributeXml(propertyName, "Timeout", Timeout);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // ServerVersion and Timeout come back boxed as int; unknown names are passed to the
            // base class.
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "ServerVersion":
                    return ServerVersion;
                case "SqlStatement":
                    return SqlStatement;
                case "Timeout":
                    return Timeout;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded by ref through the base call and all four appends,
            // which run in the same order as the Biml attributes.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ServerVersion", ServerVersion, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SqlStatement", SqlStatement, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Timeout", Timeout, default(int));
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null, another type or differing base state. Otherwise it compares
            // the connection with ReferenceStructureEquals and the three plain values with Equals,
            // in declaration order, stopping at the first difference.
            var node = value as AstExecuteTSqlStatementTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(ServerVersion, node.ServerVersion)
                && Equals(SqlStatement, node.SqlStatement)
                && Equals(Timeout, node.Timeout);
        }
    }
}
