/*
 * Models a measure group's metadata: a named node whose only member of its own is a collection of
 * measure nodes. Parsing builds measures from Measure elements inside a Measures wrapper, creating
 * each with this group as parent. The group has no XML attribute of its own, so only ParseChild is
 * overridden. Markup output, copying, merging, property lookup, JSON and structural comparison
 * each let the base class handle the inherited members first and then process the measures.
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

namespace Ixvatro.Languages.Biml.Fact
{
    public partial class AstMeasureGroupMetadataNode : AstNamedNode
    {
        /// <summary>
        /// Assigned in the constructor and exposed through Measures without a setter, so callers
        /// change the contents, not the collection.
        /// </summary>
        private VulcanCollection<AstMeasureNode> _measures;

        public AstMeasureGroupMetadataNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name Measures matches the wrapper element in ParseChild, the key in
            // GetPropertyValue and the label in markup and JSON output.
            _measures = CreateCollection<AstMeasureNode>("Measures");
        }

        [AstXNameBinding("Measure", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstMeasureNode> Measures
        {
            get { return _measures; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMeasureGroupMetadataNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name that marks this node in Biml markup.
            return "MeasureGroup";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Measures", context))
            {
                // Only Measure children create a measure parented to this group; any other name
                // gets null from the factory, and the result is left to ParseCollection. Elements
                // other than the Measures wrapper go to the base parser.
                ParseCollection<AstMeasureNode>(child, Measures, context, elementName => elementName == "Measure" ? new AstMeasureNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection comes before || so it runs even when the base has already written
            // children; the other order would short-circuit and drop the measures.
            hasChildren = EmitCollection(builder, indentCount, "Measures", Measures) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True as soon as any measure exists; with none, the base answers.
            return Measures.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Measures follow the base list in collection order; the null check guards a field the
            // constructor always assigns.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_measures != null)
            {
                foreach (AstMeasureNode item in _measures)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty group that carries only the XmlMapping names; DuplicateInto copies
            // the measures.
            return new AstMeasureGroupMetadataNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so the target reaches the base even if an
            // ArgumentException follows.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMeasureGroupMetadataNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Measures are duplicated into the target's own collection with the duplicateMapping
            // this method received.
            DuplicateCollection(Measures, result.Measures, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of another type throws InvalidCastException before any
            // merging; the measures are then merged with the given unbound references.
            var node = (AstMeasureGroupMetadataNode)frameworkItem;
            MergeCollection(Measures, node.Measures, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only Measures is answered here, as the live collection; every other name, including
            // inherited ones, goes to the base.
            switch (propertyName)
            {
                case "Measures":
                    return Measures;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The measures are written after the base members, subject to the same include flags.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Measures", Measures);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstMeasureGroupMetadataNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Reached only when the types match and the base comparison succeeded; the result then
            // depends on the measure collections alone.
            return CollectionStructureEquals(Measures, node.Measures);
        }
    }
}
