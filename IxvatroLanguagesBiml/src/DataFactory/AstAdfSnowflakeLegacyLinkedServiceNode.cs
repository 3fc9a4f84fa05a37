/*
 * Describes a legacy Snowflake linked service node that adds a password to the connection-string
 * linked service base. The password is held either as a plain Password attribute or as a
 * PasswordKVS child holding a key vault secret node. Markup fills them through ParseAttribute and
 * ParseChild, and both then flow into Biml text, per-property XML, JSON, DefinedAstNodes and
 * property lookup. Neither binding is required and this class adds no validation, so it accepts a
 * node with both or neither set. Copying and merging handle the child apart from the string,
 * through DuplicateChild and MergeChild.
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

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfSnowflakeLegacyLinkedServiceNode : AstAdfConnectionStringLinkedServiceBaseNode
    {
        /// <summary>
        /// Each member has its own counter; the child's counter is handed to SetChild instead of
        /// SetValue.
        /// </summary>
        private string _password;
        private int _passwordSetCount;
        private AstAdfKeyVaultSecretNode _passwordKVS;
        private int _passwordKVSSetCount;

        public AstAdfSnowflakeLegacyLinkedServiceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Password", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Password
        {
            get { return _password; }
            set { SetValue(ref _password, value, "Password", ref _passwordSetCount); }
        }

        /// <summary>
        /// Bound as a child element rather than an attribute; in markup it is read from a
        /// KeyVaultSecret element, not from an element named after the property.
        /// </summary>
        [AstXNameBinding("PasswordKVS", PropertyRole.Definition, SchemaType.Child, false)]
        public AstAdfKeyVaultSecretNode PasswordKVS
        {
            get { return _passwordKVS; }
            set { SetChild(ref _passwordKVS, value, "PasswordKVS", ref _passwordKVSSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfSnowflakeLegacyLinkedServiceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "SnowflakeLegacy";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Password")
            {
                ParseAttributeValue<string>(attribute, "Password", value => Password = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // A child element recognised as KeyVaultSecret becomes PasswordKVS, built by a factory
            // whose new node has this linked service as parent; every other element falls through
            // to the base.
            if (IsElement(child, "KeyVaultSecret", context))
            {
                PasswordKVS = ParseSingleton<AstAdfKeyVaultSecretNode>(child, "PasswordKVS", context, elementName => new AstAdfKeyVaultSecretNode(this));
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Password", Password, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // EmitChild sits before || so it always runs; in the reverse order a base that already
            // emitted children would short-circuit and PasswordKVS would never be written.
            // Example: base returns true and the child is null, so the result stays true.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, PasswordKVS) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Reports children when PasswordKVS is set even if the base has none, which keeps it
            // in step with GetBimlChildFragment.
            return PasswordKVS != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Adds the password child to the base's list only when it exists, so this class never
            // adds a null entry.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (PasswordKVS != null)
            {
                list.Add(PasswordKVS);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Keeps only the XML mapping's names on the new node under parentItem; Password and
            // PasswordKVS come later through DuplicateInto.
            return new AstAdfSnowflakeLegacyLinkedServiceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfSnowflakeLegacyLinkedServiceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Password = Password;
            // The child goes through DuplicateChild with duplicateMapping, while the string
            // Password is assigned directly.
            result.PasswordKVS = DuplicateChild(PasswordKVS, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstAdfSnowflakeLegacyLinkedServiceNode)frameworkItem;
            Password = node.Password;
            // Unlike in the schema mapping node, no set counters are copied; the current and
            // incoming children are both handed to MergeChild, and its result replaces
            // PasswordKVS.
            PasswordKVS = MergeChild(PasswordKVS, node.PasswordKVS, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Password", Password);
            // The child uses EmitChildXml where the string uses EmitAttributeXml, matching their
            // Child and Attribute bindings.
            EmitChildXml(propertyName, "PasswordKVS", PasswordKVS);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Password":
                    return Password;
                case "PasswordKVS":
                    return PasswordKVS;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Password", Password, null);
            // The child goes through AppendJsonChild, which receives the full set of include flags
            // so the nested node is written with the same options.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PasswordKVS", PasswordKVS);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfSnowflakeLegacyLinkedServiceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares the string by value and the child through ChildStructureEquals, so two
            // nodes holding separate but matching key vault nodes can compare equal.
            return Equals(Password, node.Password)
                && ChildStructureEquals(PasswordKVS, node.PasswordKVS);
        }
    }
}
