/*
 * Adds an access token to the linked-service node hierarchy, given either as a plain AccessToken
 * attribute or as an AccessTokenKVS key-vault-secret child. Each override handles only these two
 * members and passes everything else to AstAdfLinkedServiceBaseNode. Parsing claims the
 * AccessToken attribute and KeyVaultSecret child elements. Biml and JSON emission write the base's
 * output before its own, and duplication, merging and structural equality call the base first. The
 * literal property names used in the setters, emitters, JSON and GetPropertyValue have to stay
 * identical for each member.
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
    public abstract partial class AstAdfAccessTokenRetailLinkedServiceBaseNode : AstAdfLinkedServiceBaseNode
    {
        /// <summary>
        /// Backing value for AccessToken, passed to SetValue by reference together with its own
        /// counter _accessTokenSetCount.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Each member keeps its own counter, so the string and the child are tracked separately.
        /// </summary>
        private int _accessTokenSetCount;
        /// <summary>
        /// Backing child for AccessTokenKVS; unlike the string it is assigned through SetChild,
        /// with _accessTokenKVSSetCount as its counter.
        /// </summary>
        private AstAdfKeyVaultSecretNode _accessTokenKVS;
        private int _accessTokenKVSSetCount;

        /// <summary>
        /// Protected because the class is abstract; concrete linked services pass their parent item
        /// through to the base.
        /// </summary>
        protected AstAdfAccessTokenRetailLinkedServiceBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("AccessToken", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string AccessToken
        {
            get { return _accessToken; }
            set { SetValue(ref _accessToken, value, "AccessToken", ref _accessTokenSetCount); }
        }

        /// <summary>
        /// The binding names the child AccessTokenKVS, but ParseChild fills it from an element
        /// named KeyVaultSecret.
        /// </summary>
        [AstXNameBinding("AccessTokenKVS", PropertyRole.Definition, SchemaType.Child, false)]
        public AstAdfKeyVaultSecretNode AccessTokenKVS
        {
            get { return _accessTokenKVS; }
            set { SetChild(ref _accessTokenKVS, value, "AccessTokenKVS", ref _accessTokenKVSSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfAccessTokenRetailLinkedServiceBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The string converts implicitly to an XName with no namespace, so only an unqualified
            // AccessToken attribute matches here.
            if (attribute.Name == "AccessToken")
            {
                ParseAttributeValue<string>(attribute, "AccessToken", value => AccessToken = value);
                // Returning keeps the base from seeing the attribute as well; any other name falls
                // through to base.ParseAttribute.
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "KeyVaultSecret", context))
            {
                // The factory lambda ignores the element name it receives and builds an
                // AstAdfKeyVaultSecretNode parented to this node.
                AccessTokenKVS = ParseSingleton<AstAdfKeyVaultSecretNode>(child, "AccessTokenKVS", context, elementName => new AstAdfKeyVaultSecretNode(this));
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so AccessToken follows every inherited attribute
            // in the output.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "AccessToken", AccessToken, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitChild sits left of the || so that it runs even when the base already wrote
            // children. Swapping the operands would short-circuit and drop AccessTokenKVS whenever
            // hasChildren was already true.
            hasChildren = EmitChild(builder, indentCount, AccessTokenKVS) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return AccessTokenKVS != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // An unset AccessTokenKVS adds nothing, so the list holds only the base's nodes plus
            // an existing child.
            if (AccessTokenKVS != null)
            {
                list.Add(AccessTokenKVS);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfAccessTokenRetailLinkedServiceBaseNode;
            // A target of any other type raises ArgumentException, and this check runs after
            // base.DuplicateInto has already written into it.
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.AccessToken = AccessToken;
            // The string is assigned directly, while the child goes through DuplicateChild with
            // the same duplicateMapping the base call used.
            result.AccessTokenKVS = DuplicateChild(AccessTokenKVS, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so an argument of another type throws InvalidCastException
            // rather than the ArgumentException that DuplicateInto uses.
            var node = (AstAdfAccessTokenRetailLinkedServiceBaseNode)frameworkItem;
            // The incoming AccessToken replaces the current one even when it is null, while both
            // the current and incoming children are handed to MergeChild.
            AccessToken = node.AccessToken;
            AccessTokenKVS = MergeChild(AccessTokenKVS, node.AccessTokenKVS, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "AccessToken", AccessToken);
            EmitChildXml(propertyName, "AccessTokenKVS", AccessTokenKVS);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matching is by exact, case-sensitive string; for example "accessToken" does not
            // match here and goes to the base.
            switch (propertyName)
            {
                case "AccessToken":
                    return AccessToken;
                case "AccessTokenKVS":
                    return AccessTokenKVS;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base and both appends, so
            // each later append sees the flag as the earlier ones left it.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AccessToken", AccessToken, null);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "AccessTokenKVS", AccessTokenKVS);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfAccessTokenRetailLinkedServiceBaseNode;
            // A null value or a node of another type gives false before any property is compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static Equals treats two null tokens as equal and otherwise compares the strings
            // character by character, case-sensitively.
            return Equals(AccessToken, node.AccessToken)
                && ChildStructureEquals(AccessTokenKVS, node.AccessTokenKVS);
        }
    }
}
