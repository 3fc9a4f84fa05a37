/*
 * Models a dimension's metadata: a named node with a DimensionType value that defaults to Regular
 * and three child collections of attributes, hierarchies and attribute relationships. Parsing
 * reads the DimensionType XML attribute and three wrapper elements, Attributes,
 * AttributeHierarchies and Relationships. Each wrapper holds one kind of item, and every item is
 * created with this dimension as parent. After parsing, markup output, the list of defined nodes,
 * copying, merging, JSON and structural comparison all walk the three collections in that fixed
 * order, after the base class has handled the inherited members.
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

namespace Ixvatro.Languages.Biml.Dimension
{
    public partial class AstDimensionMetadataNode : AstNamedNode
    {
        /// <summary>
        /// Starts at Regular, the same value given as the default to markup and JSON output. A node
        /// parsed without a DimensionType attribute never reaches the setter, so it keeps Regular.
        /// </summary>
        private SsasDimensionType _dimensionType = SsasDimensionType.Regular;
        /// <summary>
        /// Passed by ref to SetValue together with the enum value; this class never reads it.
        /// </summary>
        private int _dimensionTypeSetCount;
        /// <summary>
        /// All three collections are created in the constructor and exposed without setters, so
        /// callers edit their contents only.
        /// </summary>
        private VulcanCollection<AstAttributeNode> _attributes;
        /// <summary>
        /// Called AttributeHierarchies in code and in the wrapper element, but its items are
        /// Hierarchy elements of type AstDimensionHierarchyNode.
        /// </summary>
        private VulcanCollection<AstDimensionHierarchyNode> _attributeHierarchies;
        private VulcanCollection<AstAttributeRelationshipNode> _relationships;

        public AstDimensionMetadataNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _attributes = CreateCollection<AstAttributeNode>("Attributes");
            // Each name given to CreateCollection matches its wrapper element in ParseChild, its
            // key in GetPropertyValue and its label in markup and JSON output.
            _attributeHierarchies = CreateCollection<AstDimensionHierarchyNode>("AttributeHierarchies");
            _relationships = CreateCollection<AstAttributeRelationshipNode>("Relationships");
        }

        [AstXNameBinding("DimensionType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsasDimensionType DimensionType
        {
            get { return _dimensionType; }
            set { SetValue(ref _dimensionType, value, "DimensionType", ref _dimensionTypeSetCount); }
        }

        [AstXNameBinding("Attribute", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAttributeNode> Attributes
        {
            get { return _attributes; }
        }

        [AstXNameBinding("Hierarchy", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDimensionHierarchyNode> AttributeHierarchies
        {
            get { return _attributeHierarchies; }
        }

        [AstXNameBinding("Relationship", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAttributeRelationshipNode> Relationships
        {
            get { return _relationships; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDimensionMetadataNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Dimension";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DimensionType")
            {
                // Parsed as the SsasDimensionType enum and assigned through the setter, so
                // SetValue records it.
                ParseAttributeValue<SsasDimensionType>(attribute, "DimensionType", value => DimensionType = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Each wrapper accepts only its own item name; a Hierarchy element inside Attributes,
            // for example, gets null from that factory, and the outcome is left to
            // ParseCollection. Elements matching none of the three wrappers go to the base parser.
            if (IsElement(child, "Attributes", context))
            {
                ParseCollection<AstAttributeNode>(child, Attributes, context, elementName => elementName == "Attribute" ? new AstAttributeNode(this) : null);
                return;
            }

            if (IsElement(child, "AttributeHierarchies", context))
            {
                ParseCollection<AstDimensionHierarchyNode>(child, AttributeHierarchies, context, elementName => elementName == "Hierarchy" ? new AstDimensionHierarchyNode(this) : null);
                return;
            }

            if (IsElement(child, "Relationships", context))
            {
                ParseCollection<AstAttributeRelationshipNode>(child, Relationships, context, elementName => elementName == "Relationship" ? new AstAttributeRelationshipNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Regular is passed as the default, giving the helper the value to compare
            // DimensionType against.
            EmitAttribute(builder, "DimensionType", DimensionType, SsasDimensionType.Regular);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each EmitCollection call sits before || so all three always run even once
            // hasChildren is true. The call order puts Attributes, then AttributeHierarchies, then
            // Relationships in the output.
            hasChildren = EmitCollection(builder, indentCount, "Attributes", Attributes) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "AttributeHierarchies", AttributeHierarchies) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Relationships", Relationships) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Stops at the first non-empty collection; only when all three are empty does the base
            // decide.
            return Attributes.Count > 0 || AttributeHierarchies.Count > 0 || Relationships.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Base nodes come first, then attributes, hierarchies and relationships, each in
            // collection order. The null checks skip a missing collection, although the
            // constructor assigns all three.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_attributes != null)
            {
                foreach (AstAttributeNode item in _attributes)
                {
                    list.Add(item);
                }
            }
            if (_attributeHierarchies != null)
            {
                foreach (AstDimensionHierarchyNode item in _attributeHierarchies)
                {
                    list.Add(item);
                }
            }
            if (_relationships != null)
            {
                foreach (AstAttributeRelationshipNode item in _relationships)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty dimension carrying only the XmlMapping names; DuplicateInto fills
            // in the type and the collections.
            return new AstDimensionMetadataNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so the target reaches the base even when
            // the check below then throws.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDimensionMetadataNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The enum is copied first; then one duplicateMapping is passed through all three
            // collection copies, in the order attributes, hierarchies, relationships.
            result.DimensionType = DimensionType;
            DuplicateCollection(Attributes, result.Attributes, duplicateMapping);
            DuplicateCollection(AttributeHierarchies, result.AttributeHierarchies, duplicateMapping);
            DuplicateCollection(Relationships, result.Relationships, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of another type throws InvalidCastException before
            // anything is merged. DimensionType is overwritten, and each collection is merged with
            // the same unboundReferences.
            var node = (AstDimensionMetadataNode)frameworkItem;
            DimensionType = node.DimensionType;
            MergeCollection(Attributes, node.Attributes, unboundReferences, mergeBoundXObjects);
            MergeCollection(AttributeHierarchies, node.AttributeHierarchies, unboundReferences, mergeBoundXObjects);
            MergeCollection(Relationships, node.Relationships, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The helper is given the requested property name to match against DimensionType.
            EmitAttributeXml(propertyName, "DimensionType", DimensionType);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Returns the boxed enum or the live collection instance for the four names handled
            // here; any other name goes to the base.
            switch (propertyName)
            {
                case "DimensionType":
                    return DimensionType;
                case "Attributes":
                    return Attributes;
                case "AttributeHierarchies":
                    return AttributeHierarchies;
                case "Relationships":
                    return Relationships;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // DimensionType is written with Regular as its default, then the three collections in
            // the same order as the markup output.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DimensionType", DimensionType, SsasDimensionType.Regular);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Attributes", Attributes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "AttributeHierarchies", AttributeHierarchies);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Relationships", Relationships);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDimensionMetadataNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The checks run left to right and stop at the first mismatch, so a different
            // DimensionType returns false before any collection is compared.
            return Equals(DimensionType, node.DimensionType)
                && CollectionStructureEquals(Attributes, node.Attributes)
                && CollectionStructureEquals(AttributeHierarchies, node.AttributeHierarchies)
                && CollectionStructureEquals(Relationships, node.Relationships);
        }
    }
}
