/*
 * Models a connection to a SQL Server DQS server. It derives from the general connection base
 * rather than the database-connection one and adds three settings: Qualifier, Server and
 * TargetServerVersion. Each setting is handled in the same order everywhere: parsed from an XML
 * attribute, written to Biml, XML and JSON after the base's output, copied by DuplicateInto and
 * MergeFrom, exposed by name through GetPropertyValue and compared in StructureEquals.
 * RenderedConnectionString uses Server to build a DQS_MAIN connection string when ConnectionString
 * is null or empty.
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

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstSqlServerDqsConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// Each setting pairs a backing field with a counter that SetValue receives by reference on
        /// every write.
        /// </summary>
        private string _qualifier;
        private int _qualifierSetCount;
        /// <summary>
        /// Server is null until set. While it is null, RenderedConnectionString returns
        /// ConnectionString as it stands, even when that is empty. An empty, non-null Server still
        /// builds a string, with nothing after Data Source=.
        /// </summary>
        private string _server;
        private int _serverSetCount;
        /// <summary>
        /// There is no initializer, so the value starts at default(SqlServerVersion), the same
        /// value passed as the default in emission below.
        /// </summary>
        private SqlServerVersion _targetServerVersion;
        private int _targetServerVersionSetCount;

        public AstSqlServerDqsConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Qualifier", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Qualifier
        {
            get { return _qualifier; }
            set { SetValue(ref _qualifier, value, "Qualifier", ref _qualifierSetCount); }
        }

        [AstXNameBinding("Server", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Server
        {
            get { return _server; }
            // While ConnectionString is empty, this value drives RenderedConnectionString. For
            // example, Server = "dqs01" renders "Data Source=dqs01;Initial
            // Catalog=DQS_MAIN;Integrated Security=True;".
            set { SetValue(ref _server, value, "Server", ref _serverSetCount); }
        }

        [AstXNameBinding("TargetServerVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SqlServerVersion TargetServerVersion
        {
            get { return _targetServerVersion; }
            set { SetValue(ref _targetServerVersion, value, "TargetServerVersion", ref _targetServerVersionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSqlServerDqsConnectionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "SqlServerDqsConnection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Attribute names are tested in turn. The first match parses the value, assigns it and
            // returns, and an unmatched name reaches the base.
            if (attribute.Name == "Qualifier")
            {
                ParseAttributeValue<string>(attribute, "Qualifier", value => Qualifier = value);
                return;
            }

            if (attribute.Name == "Server")
            {
                ParseAttributeValue<string>(attribute, "Server", value => Server = value);
                return;
            }

            if (attribute.Name == "TargetServerVersion")
            {
                // ParseAttributeValue converts the attribute text to the SqlServerVersion enum
                // before the setter runs.
                ParseAttributeValue<SqlServerVersion>(attribute, "TargetServerVersion", value => TargetServerVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base's attributes come first, followed by Qualifier, Server and
            // TargetServerVersion in a fixed order.
            base.GetBimlAttributeFragment(builder);
            // The strings use null as their default, and the enum uses default(SqlServerVersion).
            EmitAttribute(builder, "Qualifier", Qualifier, null);
            EmitAttribute(builder, "Server", Server, null);
            EmitAttribute(builder, "TargetServerVersion", TargetServerVersion, default(SqlServerVersion));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names carry over; the three settings stay at their initial
            // values until DuplicateInto copies them.
            return new AstSqlServerDqsConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target of the wrong type is reported as an ArgumentException rather than being
            // dereferenced.
            var result = targetItem as AstSqlServerDqsConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The values are assigned through the target's public setters, so each copy passes
            // through SetValue and its counter on the target.
            result.Qualifier = Qualifier;
            result.Server = Server;
            result.TargetServerVersion = TargetServerVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so merging from a node of another type throws
            // InvalidCastException.
            var node = (AstSqlServerDqsConnectionNode)frameworkItem;
            // All three values are overwritten, null included, after the base merge.
            Qualifier = node.Qualifier;
            Server = node.Server;
            TargetServerVersion = node.TargetServerVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The same propertyName goes to every call, which leaves each call to act or not.
            EmitAttributeXml(propertyName, "Qualifier", Qualifier);
            EmitAttributeXml(propertyName, "Server", Server);
            EmitAttributeXml(propertyName, "TargetServerVersion", TargetServerVersion);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The switch matches names by exact, case-sensitive comparison, so "server" falls
            // through to the base.
            switch (propertyName)
            {
                case "Qualifier":
                    return Qualifier;
                case "Server":
                    return Server;
                case "TargetServerVersion":
                    return TargetServerVersion;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Qualifier and Server pass null as the default; TargetServerVersion passes its enum
            // default. All three are appended after the base's members.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Qualifier", Qualifier, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Server", Server, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetServerVersion", TargetServerVersion, default(SqlServerVersion));
        }

        public override bool StructureEquals(object value)
        {
            // A null value or a value of another type returns false before the base comparison
            // runs.
            var node = value as AstSqlServerDqsConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Checks stop at the first differing setting. Two null strings count as equal, but
            // null and "" differ.
            return Equals(Qualifier, node.Qualifier)
                && Equals(Server, node.Server)
                && Equals(TargetServerVersion, node.TargetServerVersion);
        }
    }
}
