/*
 * Adds a connection string to linked services in two forms: a plain ConnectionString attribute and
 * a ConnectionStringKVS child holding an AstAdfKeyVaultSecretNode. ParseAttribute and ParseChild
 * fill these from markup, and GetBimlAttributeFragment and GetBimlChildFragment write them back.
 * DefinedAstNodes, DuplicateInto, MergeFrom, GetJson and StructureEquals carry the secret child
 * through the tree operations. The secret is assigned through SetChild, so duplication goes
 * through DuplicateChild and merging through MergeChild rather than a plain assignment.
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
    public abstract partial class AstAdfConnectionStringLinkedServiceBaseNode : AstAdfLinkedServiceBaseNode
    {
        private string _connectionString;
        private int _connectionStringSetCount;
        private AstAdfKeyVaultSecretNode _connectionStringKVS;
        private int _connectionStringKVSSetCount;

        protected AstAdfConnectionStringLinkedServiceBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The false in both bindings marks these properties as optional, unlike the required
        /// bindings on column mappings and on copy activity children.
        /// </summary>
        [AstXNameBinding("ConnectionString", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ConnectionString
        {
            get { return _connectionString; }
            set { SetValue(ref _connectionString, value, "ConnectionString", ref _connectionStringSetCount); }
        }

        [AstXNameBinding("ConnectionStringKVS", PropertyRole.Definition, SchemaType.Child, false)]
        public AstAdfKeyVaultSecretNode ConnectionStringKVS
        {
            get { return _connectionStringKVS; }
            set { SetChild(ref _connectionStringKVS, value, "ConnectionStringKVS", ref _connectionStringKVSSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfConnectionStringLinkedServiceBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only ConnectionString is an attribute; the secret arrives as a child element and is
            // handled in ParseChild. Any other attribute goes to the base.
            if (attribute.Name == "ConnectionString")
            {
                ParseAttributeValue<string>(attribute, "ConnectionString", value => ConnectionString = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // A derived linked service may read the bare element for a secret of its own, so the
            // connection string's secret is also read from a wrapper element named after the property.
            if (IsElement(child, "ConnectionStringKVS", context))
            {
                // The wrapper's first child element becomes the secret and any further children
                // are ignored. A wrapper with no child elements makes Enumerable.First throw
                // InvalidOperationException.
                ConnectionStringKVS = ParseSingleton<AstAdfKeyVaultSecretNode>(System.Linq.Enumerable.First(child.Elements()), "ConnectionStringKVS", context, elementName => new AstAdfKeyVaultSecretNode(this));
                return;
            }

            // This is the bare KeyVaultSecret form. It fills the same ConnectionStringKVS property
            // as the wrapper branch, and the factory parents the new secret node to this linked
            // service.
            if (IsElement(child, "KeyVaultSecret", context))
            {
                ConnectionStringKVS = ParseSingleton<AstAdfKeyVaultSecretNode>(child, "ConnectionStringKVS", context, elementName => new AstAdfKeyVaultSecretNode(this));
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ConnectionString", ConnectionString, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The emit call sits left of || so it always runs; written as hasChildren || Emit...,
            // a true result from the base would skip writing the secret. The secret is written
            // inside a ConnectionStringKVS wrapper, which is the form the first ParseChild branch
            // reads.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            return EmitWrappedChild(builder, indentCount, "ConnectionStringKVS", ConnectionStringKVS) || hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true when this node has a secret or the base reports children. A
            // ConnectionString alone does not count, because it is written as an attribute.
            return ConnectionStringKVS != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Appends the secret, when present, after the nodes the base defines; a null secret
            // adds nothing.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (ConnectionStringKVS != null)
            {
                list.Add(ConnectionStringKVS);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target of any other type throws ArgumentException. The secret goes through
            // DuplicateChild with the shared duplicateMapping, while the string is assigned as is.
            var result = targetItem as AstAdfConnectionStringLinkedServiceBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ConnectionString = ConnectionString;
            result.ConnectionStringKVS = DuplicateChild(ConnectionStringKVS, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a node of another type throws InvalidCastException. The
            // string is taken from the other node even when it is null, while the secret is
            // combined by MergeChild from this node's current secret and the incoming one.
            var node = (AstAdfConnectionStringLinkedServiceBaseNode)frameworkItem;
            ConnectionString = node.ConnectionString;
            ConnectionStringKVS = MergeChild(ConnectionStringKVS, node.ConnectionStringKVS, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ConnectionString", ConnectionString);
            // The secret is emitted through the wrapped-child helper under the ConnectionStringKVS
            // name, matching how GetBimlChildFragment writes it.
            EmitWrappedChildXml(propertyName, "ConnectionStringKVS", ConnectionStringKVS);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Each name returns the property's current value, with the secret returned as the
                // node itself. Any other name is looked up by the base.
                case "ConnectionString":
                    return ConnectionString;
                case "ConnectionStringKVS":
                    return ConnectionStringKVS;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The string goes through AppendJsonValue and the secret through AppendJsonChild.
            // AppendJsonChild also takes the guid, name, type and empty-collection flags for the
            // child's own output, and includeLeadingComma carries the comma state between the
            // calls.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ConnectionString", ConnectionString, null);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ConnectionStringKVS", ConnectionStringKVS);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfConnectionStringLinkedServiceBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // After the type and base checks, the string is compared with object.Equals and the
            // secret with ChildStructureEquals, and both must match.
            return Equals(ConnectionString, node.ConnectionString)
                && ChildStructureEquals(ConnectionStringKVS, node.ConnectionStringKVS);
        }
    }
}
