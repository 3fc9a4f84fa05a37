/*
 * Models a named cube measure group. It holds an optional reference to a measure group metadata
 * node and three ordered child collections: measures, dimension bindings and partitions. Parsing
 * queues FactName under the key "Fact" for BindReference to resolve, and reads each collection
 * from its own wrapper element. The bindings collection is filled with regular or reference
 * binding nodes by a private factory that picks the type from the element name. Biml and JSON
 * output, the defined-node list, duplication, merging and structural comparison all walk the
 * collections in the same order: Measures, CubeDimensionBindings, Partitions.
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
    public partial class AstCubeMeasureGroupNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for Fact. Nothing in this class validates it, so it may stay null.
        /// </summary>
        private AstMeasureGroupMetadataNode _fact;
        /// <summary>
        /// Passed by ref to SetReference with _fact on every set. No other member here reads it.
        /// </summary>
        private int _factSetCount;
        private VulcanCollection<AstCubeMeasureNode> _measures;
        /// <summary>
        /// Holds both binding subtypes under their shared base type.
        /// </summary>
        private VulcanCollection<AstCubeDimensionBindingBaseNode> _cubeDimensionBindings;
        private VulcanCollection<AstCubePartitionNode> _partitions;

        public AstCubeMeasureGroupNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // All three collections are created once here and have no setters. Parsing,
            // duplication and merging add into these instances.
            _measures = CreateCollection<AstCubeMeasureNode>("Measures");
            _cubeDimensionBindings = CreateCollection<AstCubeDimensionBindingBaseNode>("CubeDimensionBindings");
            _partitions = CreateCollection<AstCubePartitionNode>("Partitions");
        }

        [AstXNameBinding("FactName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstMeasureGroupMetadataNode Fact
        {
            get { return _fact; }
            set
            {
                // Goes through SetReference, then runs the change hook after it returns.
                SetReference(ref _fact, value, "Fact", ref _factSetCount);
                OnFactChanged();
            }
        }

        /// <summary>
        /// Partial hook declared without a body here. The call is removed at compile time unless
        /// some part of the partial class supplies one.
        /// </summary>
        partial void OnFactChanged();

        [AstXNameBinding("Measure", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeMeasureNode> Measures
        {
            get { return _measures; }
        }

        /// <summary>
        /// The two attributes map each element name to a concrete subtype of the declared item
        /// type, mirroring the two cases in CreateAstCubeDimensionBindingBaseNodeItem.
        /// </summary>
        [AstXNameBinding("RegularBinding", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCubeDimensionRegularBindingNode))]
        [AstXNameBinding("ReferenceBinding", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCubeDimensionReferenceBindingNode))]
        public VulcanCollection<AstCubeDimensionBindingBaseNode> CubeDimensionBindings
        {
            get { return _cubeDimensionBindings; }
        }

        [AstXNameBinding("Partition", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePartitionNode> Partitions
        {
            get { return _partitions; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeMeasureGroupNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name written for this node in Biml output.
            return "MeasureGroup";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "FactName")
            {
                // Queued under "Fact", the key BindReference tests. The return stops the base
                // parser from also handling the attribute.
                AddUnboundReference("Fact", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Each wrapper element is tested in turn, and each match returns once handled. An
            // element matching none of the three reaches base.ParseChild.
            if (IsElement(child, "Measures", context))
            {
                ParseCollection<AstCubeMeasureNode>(child, Measures, context, elementName => elementName == "Measure" ? new AstCubeMeasureNode(this) : null);
                return;
            }

            if (IsElement(child, "CubeDimensionBindings", context))
            {
                // Uses the named factory method instead of a lambda because this collection
                // accepts two element names.
                ParseCollection<AstCubeDimensionBindingBaseNode>(child, CubeDimensionBindings, context, CreateAstCubeDimensionBindingBaseNodeItem);
                return;
            }

            if (IsElement(child, "Partitions", context))
            {
                // Only "Partition" elements become partition nodes. Any other name makes the
                // factory return null for ParseCollection to handle.
                ParseCollection<AstCubePartitionNode>(child, Partitions, context, elementName => elementName == "Partition" ? new AstCubePartitionNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Returns a new binding parented to this group for the two known names and null otherwise.
        /// For example, "ReferenceBinding" yields an AstCubeDimensionReferenceBindingNode, while
        /// "Binding" yields null.
        /// </summary>
        private AstCubeDimensionBindingBaseNode CreateAstCubeDimensionBindingBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "RegularBinding":
                    return new AstCubeDimensionRegularBindingNode(this);
                case "ReferenceBinding":
                    return new AstCubeDimensionReferenceBindingNode(this);
                default:
                    return null;
            }
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Fact")
            {
                // A failed lookup falls through to the base call. Fact is assigned, and true
                // returned, only when a matching AstMeasureGroupMetadataNode is found.
                AstMeasureGroupMetadataNode referenceValue = LookupReference<AstMeasureGroupMetadataNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Fact = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Fact")
            {
                // Cleared through the setter, after which the base still receives the call because
                // there is no return.
                Fact = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written after the inherited attributes.
            EmitReferenceAttribute(builder, "FactName", Fact);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each EmitCollection call is the left operand of ||, so all three collections are
            // written even after one returns true. For example, with empty measures and one
            // binding, the partitions are still emitted and the result is true.
            hasChildren = EmitCollection(builder, indentCount, "Measures", Measures) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "CubeDimensionBindings", CubeDimensionBindings) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Partitions", Partitions) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Stops at the first non-empty collection in the order measures, bindings, partitions.
            // The base is asked only when all three are empty.
            return Measures.Count > 0 || CubeDimensionBindings.Count > 0 || Partitions.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The base entries come first, then measures, bindings and partitions, each in
            // collection order. A null collection contributes nothing.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_measures != null)
            {
                foreach (AstCubeMeasureNode item in _measures)
                {
                    list.Add(item);
                }
            }
            if (_cubeDimensionBindings != null)
            {
                foreach (AstCubeDimensionBindingBaseNode item in _cubeDimensionBindings)
                {
                    list.Add(item);
                }
            }
            if (_partitions != null)
            {
                foreach (AstCubePartitionNode item in _partitions)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the XML mapping names onto the new node's existing XmlMapping. Fact and
            // the collections are filled by DuplicateInto.
            return new AstCubeMeasureGroupNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong target type has already
            // received the base part when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubeMeasureGroupNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Fact is mapped first. The collections are then duplicated into the target's existing
            // instances in the same fixed order used elsewhere.
            result.Fact = DuplicateReference(Fact, duplicateMapping);
            DuplicateCollection(Measures, result.Measures, duplicateMapping);
            DuplicateCollection(CubeDimensionBindings, result.CubeDimensionBindings, duplicateMapping);
            DuplicateCollection(Partitions, result.Partitions, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so another source type throws InvalidCastException after the base
            // merge. Fact is shared with the source, while each collection is merged in place.
            var node = (AstCubeMeasureGroupNode)frameworkItem;
            Fact = node.Fact;
            MergeCollection(Measures, node.Measures, unboundReferences, mergeBoundXObjects);
            MergeCollection(CubeDimensionBindings, node.CubeDimensionBindings, unboundReferences, mergeBoundXObjects);
            MergeCollection(Partitions, node.Partitions, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only Fact is handled here. None of the three collections has a branch in this
            // method.
            EmitReferenceXml(propertyName, "Fact", "FactName", Fact);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Answers the reference and the three collection names. Anything else, including
            // inherited properties, goes to the base.
            switch (propertyName)
            {
                case "Fact":
                    return Fact;
                case "Measures":
                    return Measures;
                case "CubeDimensionBindings":
                    return CubeDimensionBindings;
                case "Partitions":
                    return Partitions;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is passed by ref through each appender so every one can update
            // it for the next. Output order is base, Fact, Measures, CubeDimensionBindings,
            // Partitions.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Fact", Fact);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Measures", Measures);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "CubeDimensionBindings", CubeDimensionBindings);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Partitions", Partitions);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCubeMeasureGroupNode;
            // Null or another type returns false before the base comparison.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain compares Fact first and then the collections in the shared order,
            // stopping at the first difference.
            return ReferenceStructureEquals(Fact, node.Fact)
                && CollectionStructureEquals(Measures, node.Measures)
                && CollectionStructureEquals(CubeDimensionBindings, node.CubeDimensionBindings)
                && CollectionStructureEquals(Partitions, node.Partitions);
        }
    }
}
