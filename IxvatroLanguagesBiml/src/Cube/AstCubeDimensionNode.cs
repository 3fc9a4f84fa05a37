/*
 * Models a named cube dimension that points at a dimension metadata node and owns two child
 * collections, cube attributes and hierarchies. ParseAttribute turns the DimensionName attribute
 * into an unbound reference, which BindReference later resolves through the symbol table.
 * ParseChild reads the Attributes and Hierarchies wrapper elements into new nodes parented to this
 * one. These three properties then pass through Biml, XML and JSON output, validation, duplication
 * via an empty husk and DuplicateInto, merging, lookup by name and structural comparison.
 * Reference handling follows the same pattern as the binding classes, and the collections add
 * child emission and the list of defined nodes.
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

namespace Ixvatro.Languages.Biml.Cube
{
    public partial class AstCubeDimensionNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for Dimension; the setter routes each assignment into it through
        /// SetReference.
        /// </summary>
        private AstDimensionMetadataNode _dimension;
        /// <summary>
        /// Passed by ref to SetReference together with _dimension on each assignment; no other
        /// method here reads it.
        /// </summary>
        private int _dimensionSetCount;
        /// <summary>
        /// Created in the constructor and exposed through a getter-only property, so callers change
        /// its items rather than replace the collection.
        /// </summary>
        private VulcanCollection<AstCubeAttributeNode> _attributes;
        private VulcanCollection<AstCubeHierarchyNode> _hierarchies;

        public AstCubeDimensionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each collection is created under the same name that GetPropertyValue and the JSON
            // output use for it.
            _attributes = CreateCollection<AstCubeAttributeNode>("Attributes");
            _hierarchies = CreateCollection<AstCubeHierarchyNode>("Hierarchies");
        }

        [AstXNameBinding("DimensionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstDimensionMetadataNode Dimension
        {
            get { return _dimension; }
            // SetReference updates the field and its counter by ref before the hook runs. Null
            // takes the same path when ForceNull clears the reference.
            set
            {
                SetReference(ref _dimension, value, "Dimension", ref _dimensionSetCount);
                OnDimensionChanged();
            }
        }

        /// <summary>
        /// Partial hook called after each assignment; if no other part of the class implements it,
        /// the call does nothing.
        /// </summary>
        partial void OnDimensionChanged();

        /// <summary>
        /// Items appear as Attribute elements, which ParseChild reads from inside an Attributes
        /// wrapper element.
        /// </summary>
        [AstXNameBinding("Attribute", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeAttributeNode> Attributes
        {
            get { return _attributes; }
        }

        [AstXNameBinding("Hierarchy", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeHierarchyNode> Hierarchies
        {
            get { return _hierarchies; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeDimensionNode"; }
        }

        /// <summary>
        /// Elements for this node are named CubeDimension, which differs from the class name
        /// returned by FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "CubeDimension";
        }

        /// <summary>
        /// The string converts to an XName with no namespace, so only an unqualified DimensionName
        /// attribute is kept as an unbound reference. Anything else goes to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DimensionName")
            {
                AddUnboundReference("Dimension", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // The factory makes an AstCubeAttributeNode parented to this node for each Attribute
            // element and returns null for any other name, leaving ParseCollection to treat that
            // case. The return keeps the wrapper away from the Hierarchies test and the base
            // parser.
            if (IsElement(child, "Attributes", context))
            {
                ParseCollection<AstCubeAttributeNode>(child, Attributes, context, elementName => elementName == "Attribute" ? new AstCubeAttributeNode(this) : null);
                return;
            }

            // Same as for Attributes: Hierarchy elements become AstCubeHierarchyNode children, and
            // any other name gets null from the factory.
            if (IsElement(child, "Hierarchies", context))
            {
                ParseCollection<AstCubeHierarchyNode>(child, Hierarchies, context, elementName => elementName == "Hierarchy" ? new AstCubeHierarchyNode(this) : null);
                return;
            }

            // Elements that match neither wrapper name are handed to the base parser.
            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // A resolved node is assigned through the setter and true is returned. A null lookup
            // falls through to the base call, which then decides the outcome.
            if (propertyName == "Dimension")
            {
                AstDimensionMetadataNode referenceValue = LookupReference<AstDimensionMetadataNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Dimension = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Only Dimension can be cleared by name here, and the collections are left untouched.
            // The base still runs for every name afterwards.
            if (propertyName == "Dimension")
            {
                Dimension = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "DimensionName", Dimension);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Each EmitCollection call sits left of ||, so it runs even when hasChildren is
            // already true. Written the other way round, short-circuiting would skip the
            // Hierarchies output once anything earlier had been written. For example, if the base
            // returns false, Attributes returns true and Hierarchies returns false, the result is
            // true.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Attributes", Attributes) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Hierarchies", Hierarchies) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Evaluated left to right with short-circuiting: with 0 attributes and 2 hierarchies
            // it returns true without calling the base.
            return Attributes.Count > 0 || Hierarchies.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Items are added to the list the base returned, in order: base items, then
            // attributes, then hierarchies. With 2 attributes and 1 hierarchy, a base list of N
            // items ends with N + 3. The Dimension reference is not added.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // The null checks let an unset field be skipped instead of making foreach throw.
            if (_attributes != null)
            {
                foreach (AstCubeAttributeNode item in _attributes)
                {
                    list.Add(item);
                }
            }
            if (_hierarchies != null)
            {
                foreach (AstCubeHierarchyNode item in _hierarchies)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // A null Dimension, whether the attribute was absent or its name did not resolve, is
            // reported as required.
            if (Dimension == null)
            {
                ReportRequired(validationReporter, "Dimension");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer sets PropertyName and XmlElementName on the new node's
            // existing XmlMapping object, copying both from this node. The husk takes no Dimension
            // and no collection items from this node; DuplicateInto copies those.
            return new AstCubeDimensionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base runs before the type check, so the ArgumentException for a wrong target
            // comes after the base has handled that target.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubeDimensionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the mapping. Each collection goes
            // through DuplicateCollection into the target's own collection instance.
            result.Dimension = DuplicateReference(Dimension, duplicateMapping);
            DuplicateCollection(Attributes, result.Attributes, duplicateMapping);
            DuplicateCollection(Hierarchies, result.Hierarchies, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of another type throws InvalidCastException after the base
            // merge. Dimension is overwritten with the source's value, null included, while the
            // collections go through MergeCollection with the unbound references and the flag.
            var node = (AstCubeDimensionNode)frameworkItem;
            Dimension = node.Dimension;
            MergeCollection(Attributes, node.Attributes, unboundReferences, mergeBoundXObjects);
            MergeCollection(Hierarchies, node.Hierarchies, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only the Dimension reference gets an XML call in this override; the collections have
            // none here.
            EmitReferenceXml(propertyName, "Dimension", "DimensionName", Dimension);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matching is exact and case-sensitive, and any unmatched name is passed to the base.
            switch (propertyName)
            {
                case "Dimension":
                    return Dimension;
                case "Attributes":
                    return Attributes;
                case "Hierarchies":
                    return Hierarchies;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The reference is appended before the two collections. The collections receive all
            // the inclusion flags, while the reference takes only camelCaseNames and
            // includeNullValues.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Dimension", Dimension);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Attributes", Attributes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Hierarchies", Hierarchies);
        }

        public override bool StructureEquals(object value)
        {
            // The as cast gives null for null or another type, which returns false.
            var node = value as AstCubeDimensionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first mismatch: Attributes are compared only when the
            // references match, and Hierarchies only when Attributes do.
            return ReferenceStructureEquals(Dimension, node.Dimension)
                && CollectionStructureEquals(Attributes, node.Attributes)
                && CollectionStructureEquals(Hierarchies, node.Hierarchies);
        }
    }
}
