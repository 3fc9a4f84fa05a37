/*
 * Holds a named metadata model entity whose only content of its own is an ordered collection of
 * MetadataModelProperty child nodes. The constructor creates the collection once. ParseChild fills
 * it from a Properties wrapper element, GetBimlChildFragment writes it back, and DefinedAstNodes
 * reports its items. It is copied, merged, serialized to JSON and compared through the base
 * class's collection helpers. Each override calls its base version first, so inherited named-node
 * state is handled before the collection.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Tabular
{
    public partial class AstMetadataModelEntityNode : AstNamedNode
    {
        /// <summary>
        /// Set in the constructor and exposed only through a getter, so callers can change its
        /// contents but cannot replace the collection.
        /// </summary>
        private VulcanCollection<AstMetadataModelPropertyNode> _properties;

        public AstMetadataModelEntityNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name passed here, Properties, is the same name ParseChild and EmitCollection use
            // for the wrapper element.
            _properties = CreateCollection<AstMetadataModelPropertyNode>("Properties");
        }

        /// <summary>
        /// The binding names the item element, MetadataModelProperty, while the wrapper element
        /// holding the items is Properties.
        /// </summary>
        [AstXNameBinding("MetadataModelProperty", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstMetadataModelPropertyNode> Properties
        {
            get { return _properties; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMetadataModelEntityNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MetadataModelEntity";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // For a Properties wrapper, the factory builds an AstMetadataModelPropertyNode
            // parented to this entity for each MetadataModelProperty element. It yields null for
            // any other element name, and ParseCollection decides what to do with those.
            if (IsElement(child, "Properties", context))
            {
                ParseCollection<AstMetadataModelPropertyNode>(child, Properties, context, elementName => elementName == "MetadataModelProperty" ? new AstMetadataModelPropertyNode(this) : null);
                return;
            }

            // Children other than the Properties wrapper are left to the base class.
            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it runs even when the base already reported
            // children.
            hasChildren = EmitCollection(builder, indentCount, "Properties", Properties) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // An empty collection adds nothing, so the answer then depends only on the base.
            return Properties.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Appends each property node, in collection order, after whatever the base returned.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_properties != null)
            {
                foreach (AstMetadataModelPropertyNode item in _properties)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstMetadataModelEntityNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so a wrong target already holds base
            // values when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMetadataModelEntityNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Passes duplicateMapping on to DuplicateCollection together with the source and
            // target collections.
            DuplicateCollection(Properties, result.Properties, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The direct cast throws InvalidCastException for other types. How the two collections
            // combine is left to MergeCollection.
            var node = (AstMetadataModelEntityNode)frameworkItem;
            MergeCollection(Properties, node.Properties, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only the name Properties is handled here; it returns the live collection, not a
            // copy. Other names go to the base.
            switch (propertyName)
            {
                case "Properties":
                    return Properties;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The collection is appended under the name Properties after the base members.
            // includeEmptyCollections and the other flags are passed on for the helper to apply.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Properties", Properties);
        }

        public override bool StructureEquals(object value)
        {
            // Null, a different type or a base mismatch gives false before
            // CollectionStructureEquals compares the two Properties collections.
            var node = value as AstMetadataModelEntityNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(Properties, node.Properties);
        }
    }
}
