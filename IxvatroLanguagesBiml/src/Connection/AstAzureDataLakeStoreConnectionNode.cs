/*
 * Models the Azure Data Lake Store connection element, adding six attribute-backed settings
 * (authentication mode, host, password, secret key, tenant and user name) to the inherited
 * connection base. The same six appear in the same order in every member: parsing from XML
 * attributes, writing Biml attributes, per-property XML and JSON, copying through DuplicateInto,
 * overwriting through MergeFrom, and comparison in StructureEquals. Each setter passes its backing
 * field and a per-property set counter to SetValue by reference. Adding a setting therefore means
 * touching each of these members, keeping the default passed to the writers equal to the field's
 * starting value.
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
    public partial class AstAzureDataLakeStoreConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// No initializer, so it starts as ServicePrincipal, the first and therefore zero member of
        /// AzureDataLakeStoreAuthentication.
        /// </summary>
        private AzureDataLakeStoreAuthentication _authentication;
        private int _authenticationSetCount;
        /// <summary>
        /// The five string fields start as null, the default later passed to the markup and JSON
        /// writers.
        /// </summary>
        private string _host;
        private int _hostSetCount;
        private string _password;
        private int _passwordSetCount;
        private string _secretKey;
        private int _secretKeySetCount;
        private string _tenant;
        private int _tenantSetCount;
        private string _username;
        private int _usernameSetCount;

        public AstAzureDataLakeStoreConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Binds Authentication to an XML attribute of the same name with the Definition role; the
        /// other five properties follow the same pattern under their own names.
        /// </summary>
        [AstXNameBinding("Authentication", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AzureDataLakeStoreAuthentication Authentication
        {
            get { return _authentication; }
            set { SetValue(ref _authentication, value, "Authentication", ref _authenticationSetCount); }
        }

        [AstXNameBinding("Host", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Host
        {
            get { return _host; }
            set { SetValue(ref _host, value, "Host", ref _hostSetCount); }
        }

        [AstXNameBinding("Password", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Password
        {
            get { return _password; }
            set { SetValue(ref _password, value, "Password", ref _passwordSetCount); }
        }

        [AstXNameBinding("SecretKey", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SecretKey
        {
            get { return _secretKey; }
            set { SetValue(ref _secretKey, value, "SecretKey", ref _secretKeySetCount); }
        }

        [AstXNameBinding("Tenant", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Tenant
        {
            get { return _tenant; }
            set { SetValue(ref _tenant, value, "Tenant", ref _tenantSetCount); }
        }

        [AstXNameBinding("Username", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Username
        {
            get { return _username; }
            set { SetValue(ref _username, value, "Username", ref _usernameSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class static, so the compile-time type decides which
        /// name is returned.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureDataLakeStoreConnectionNode"; }
        }

        /// <summary>
        /// Element name used in markup, without the Ast prefix and Node suffix of the class name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "AzureDataLakeStoreConnection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each branch returns after assigning its property, so an attribute is parsed at most
            // once; string names convert to namespace-free XNames, so qualified attributes fall to
            // the base parser.
            if (attribute.Name == "Authentication")
            {
                // The generic argument tells ParseAttributeValue to turn the attribute text into
                // the enum before the lambda assigns it.
                ParseAttributeValue<AzureDataLakeStoreAuthentication>(attribute, "Authentication", value => Authentication = value);
                return;
            }

            if (attribute.Name == "Host")
            {
                ParseAttributeValue<string>(attribute, "Host", value => Host = value);
                return;
            }

            if (attribute.Name == "Password")
            {
                ParseAttributeValue<string>(attribute, "Password", value => Password = value);
                return;
            }

            if (attribute.Name == "SecretKey")
            {
                ParseAttributeValue<string>(attribute, "SecretKey", value => SecretKey = value);
                return;
            }

            if (attribute.Name == "Tenant")
            {
                ParseAttributeValue<string>(attribute, "Tenant", value => Tenant = value);
                return;
            }

            if (attribute.Name == "Username")
            {
                ParseAttributeValue<string>(attribute, "Username", value => Username = value);
                return;
            }

            // Any name not matched above, including a differently cased one, is handled by the
            // base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, followed by the six settings in the same order
            // used everywhere in this class.
            base.GetBimlAttributeFragment(builder);
            // default(AzureDataLakeStoreAuthentication) is ServicePrincipal, so a node left unset
            // passes a value equal to its default argument, while UsernamePassword differs from
            // it.
            EmitAttribute(builder, "Authentication", Authentication, default(AzureDataLakeStoreAuthentication));
            EmitAttribute(builder, "Host", Host, null);
            EmitAttribute(builder, "Password", Password, null);
            EmitAttribute(builder, "SecretKey", SecretKey, null);
            EmitAttribute(builder, "Tenant", Tenant, null);
            EmitAttribute(builder, "Username", Username, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type with only the XML mapping names copied; all six
            // settings stay at their starting values until DuplicateInto copies them.
            return new AstAzureDataLakeStoreConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy happens before the type check, so a wrong target has already received
            // it when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAzureDataLakeStoreConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Strings are immutable, so sharing the same string references between the two nodes
            // does not tie later changes to each other; each assignment goes through the target's
            // setter.
            result.Authentication = Authentication;
            result.Host = Host;
            result.Password = Password;
            result.SecretKey = SecretKey;
            result.Tenant = Tenant;
            result.Username = Username;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: an item of another type throws InvalidCastException rather than the
            // ArgumentException used by DuplicateInto.
            var node = (AstAzureDataLakeStoreConnectionNode)frameworkItem;
            // All six are overwritten unconditionally, so nulls on the source node clear the
            // matching values here.
            Authentication = node.Authentication;
            Host = node.Host;
            Password = node.Password;
            SecretKey = node.SecretKey;
            Tenant = node.Tenant;
            Username = node.Username;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each call receives the requested propertyName with its own attribute name, after the
            // base has processed the same request.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Authentication", Authentication);
            EmitAttributeXml(propertyName, "Host", Host);
            EmitAttributeXml(propertyName, "Password", Password);
            EmitAttributeXml(propertyName, "SecretKey", SecretKey);
            EmitAttributeXml(propertyName, "Tenant", Tenant);
            EmitAttributeXml(propertyName, "Username", Username);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact, case-sensitive matching: GetPropertyValue("Tenant") returns Tenant, while
            // "tenant" is passed to the base; Authentication comes back as a boxed enum.
            switch (propertyName)
            {
                case "Authentication":
                    return Authentication;
                case "Host":
                    return Host;
                case "Password":
                    return Password;
                case "SecretKey":
                    return SecretKey;
                case "Tenant":
                    return Tenant;
                case "Username":
                    return Username;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference so the comma state left by the base
            // entries flows through each of the six appends in turn.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Uses the same defaults as the Biml writer: the enum's zero value for Authentication
            // and null for every string.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Authentication", Authentication, default(AzureDataLakeStoreAuthentication));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Host", Host, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Password", Password, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SecretKey", SecretKey, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Tenant", Tenant, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Username", Username, null);
        }

        public override bool StructureEquals(object value)
        {
            // The as test also admits subclass instances; null, unrelated objects or a failing
            // base comparison return false before any field is compared.
            var node = value as AstAzureDataLakeStoreConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first differing setting; static Equals treats two null
            // strings as equal, so two nodes with no tenant still match on Tenant.
            return Equals(Authentication, node.Authentication)
                && Equals(Host, node.Host)
                && Equals(Password, node.Password)
                && Equals(SecretKey, node.SecretKey)
                && Equals(Tenant, node.Tenant)
                && Equals(Username, node.Username);
        }
    }
}
