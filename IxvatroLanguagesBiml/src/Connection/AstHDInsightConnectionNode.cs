/*
 * Models an HDInsight connection with three optional strings: a cluster, a user name and a
 * password. When ConnectionString is empty, RenderedConnectionString builds one from Cluster and
 * Username alone, so Cluster "x" and Username "u" give "ClusterDnsName=x;Username=u;". The three
 * values are parsed from attributes, written back as Biml, XML and JSON, copied, merged and
 * compared, each time after the base connection has handled its own properties.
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
    public partial class AstHDInsightConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// Each value is paired with a set count that its setter hands to SetValue.
        /// </summary>
        private string _cluster;
        private int _clusterSetCount;
        private string _password;
        private int _passwordSetCount;
        private string _username;
        private int _usernameSetCount;

        public AstHDInsightConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The last binding argument is false for all three properties, and a null Cluster or
        /// Username is not rejected; string.Format then renders it as empty, as in
        /// "ClusterDnsName=;Username=u;".
        /// </summary>
        [AstXNameBinding("Cluster", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Cluster
        {
            get { return _cluster; }
            set { SetValue(ref _cluster, value, "Cluster", ref _clusterSetCount); }
        }

        /// <summary>
        /// Password plays no part in the rendered connection string, which uses only Cluster and
        /// Username; it is still emitted, serialized, duplicated and compared like the other two.
        /// </summary>
        [AstXNameBinding("Password", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Password
        {
            get { return _password; }
            set { SetValue(ref _password, value, "Password", ref _passwordSetCount); }
        }

        [AstXNameBinding("Username", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Username
        {
            get { return _username; }
            set { SetValue(ref _username, value, "Username", ref _usernameSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstHDInsightConnectionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "HDInsightConnection";
        }

        /// <summary>
        /// Each of the three names is read as a string and returns at once; any other attribute
        /// name falls through to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Cluster")
            {
                ParseAttributeValue<string>(attribute, "Cluster", value => Cluster = value);
                return;
            }

            if (attribute.Name == "Password")
            {
                ParseAttributeValue<string>(attribute, "Password", value => Password = value);
                return;
            }

            if (attribute.Name == "Username")
            {
                ParseAttributeValue<string>(attribute, "Username", value => Username = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Emits the base attributes, then Cluster, Password and Username, each with null as its
        /// default.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Cluster", Cluster, null);
            EmitAttribute(builder, "Password", Password, null);
            EmitAttribute(builder, "Username", Username, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The duplicate starts with only the parent and XML mapping names; DuplicateInto
            // copies the three strings afterwards.
            return new AstHDInsightConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstHDInsightConnectionNode;
            if (result == null)
            {
                // Raised when the target isn't this node type, after the base has already copied
                // its properties into it.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Strings are immutable, so sharing them between the two nodes means a later
            // assignment on either one leaves the other unchanged.
            result.Cluster = Cluster;
            result.Password = Password;
            result.Username = Username;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a source of another type throws InvalidCastException after
            // base.MergeFrom has run; the three values then go through the setters.
            var node = (AstHDInsightConnectionNode)frameworkItem;
            Cluster = node.Cluster;
            Password = node.Password;
            Username = node.Username;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The base is offered the requested property first; each helper then pairs the
            // requested name with one of the three properties.
            EmitAttributeXml(propertyName, "Cluster", Cluster);
            EmitAttributeXml(propertyName, "Password", Password);
            EmitAttributeXml(propertyName, "Username", Username);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Unlisted names fall to the base, so "ConnectionString", which this class does not
            // declare, is answered there.
            switch (propertyName)
            {
                case "Cluster":
                    return Cluster;
                case "Password":
                    return Password;
                case "Username":
                    return Username;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base and each append, so the
            // comma state carries from one value to the next; null is the default given for all
            // three.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Cluster", Cluster, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Password", Password, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Username", Username, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstHDInsightConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // After the type and base checks, the three strings are compared in order with ordinal
            // string equality, and the chain stops at the first difference.
            return Equals(Cluster, node.Cluster)
                && Equals(Password, node.Password)
                && Equals(Username, node.Username);
        }
    }
}
