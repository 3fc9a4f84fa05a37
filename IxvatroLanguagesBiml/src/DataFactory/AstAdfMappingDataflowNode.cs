/*
 * Models a mapping dataflow as a named node that owns two child collections of dataflow
 * components, Sources and Sinks. Parsing routes the "Sources" and "Sinks" child elements to one
 * shared factory, which builds a dataset source or a dataset sink from each item's element name.
 * The other overrides call their base counterpart first and then handle Sources before Sinks,
 * which fixes that order in Biml, JSON, the defined-node list and comparisons. Duplication makes
 * an empty husk and then copies both collections through the caller's duplicate mapping.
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
    public partial class AstAdfMappingDataflowNode : AstNamedNode
    {
        /// <summary>
        /// Created in the constructor under the name "Sources". It is typed to the common component
        /// base so it can hold both dataset sources and dataset sinks.
        /// </summary>
        private VulcanCollection<AstAdfDataflowComponentBaseNode> _sources;
        /// <summary>
        /// Has the same element type as _sources; nothing in this class keeps a source node out of
        /// it.
        /// </summary>
        private VulcanCollection<AstAdfDataflowComponentBaseNode> _sinks;

        public AstAdfMappingDataflowNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Both collections are built here, before any parsing, so ParseChild has collections
            // to fill.
            _sources = CreateCollection<AstAdfDataflowComponentBaseNode>("Sources");
            _sinks = CreateCollection<AstAdfDataflowComponentBaseNode>("Sinks");
        }

        /// <summary>
        /// Sources and Sinks carry the same two bindings, so either element name is accepted in
        /// either collection.
        /// </summary>
        [AstXNameBinding("DatasetSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfDataflowDatasetSourceNode))]
        [AstXNameBinding("DatasetSink", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfDataflowDatasetSinkNode))]
        public VulcanCollection<AstAdfDataflowComponentBaseNode> Sources
        {
            get { return _sources; }
        }

        [AstXNameBinding("DatasetSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfDataflowDatasetSourceNode))]
        [AstXNameBinding("DatasetSink", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfDataflowDatasetSinkNode))]
        public VulcanCollection<AstAdfDataflowComponentBaseNode> Sinks
        {
            get { return _sinks; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfMappingDataflowNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MappingDataflow";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Child elements are checked by name in order: "Sources" fills Sources and returns,
            // "Sinks" fills Sinks and returns, and anything else goes to the base parser.
            if (IsElement(child, "Sources", context))
            {
                ParseCollection<AstAdfDataflowComponentBaseNode>(child, Sources, context, CreateAstAdfDataflowComponentBaseNodeItem);
                return;
            }

            if (IsElement(child, "Sinks", context))
            {
                ParseCollection<AstAdfDataflowComponentBaseNode>(child, Sinks, context, CreateAstAdfDataflowComponentBaseNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Shared by both collections. "DatasetSource" yields a dataset source and "DatasetSink" a
        /// dataset sink, each parented to this dataflow; any other element name returns null to
        /// ParseCollection.
        /// </summary>
        private AstAdfDataflowComponentBaseNode CreateAstAdfDataflowComponentBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "DatasetSource":
                    return new AstAdfDataflowDatasetSourceNode(this);
                case "DatasetSink":
                    return new AstAdfDataflowDatasetSinkNode(this);
                default:
                    return null;
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it always runs; with the operands swapped,
            // a true result from the base would skip writing Sources. For example, if base returns
            // true and Sources is empty, the result stays true whatever EmitCollection returns.
            hasChildren = EmitCollection(builder, indentCount, "Sources", Sources) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Sinks", Sinks) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Short-circuits: with two sources the result is true without counting Sinks or asking
            // the base.
            return Sources.Count > 0 || Sinks.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The returned list holds the base nodes first, then every source, then every sink.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_sources != null)
            {
                foreach (AstAdfDataflowComponentBaseNode item in _sources)
                {
                    list.Add(item);
                }
            }
            if (_sinks != null)
            {
                foreach (AstAdfDataflowComponentBaseNode item in _sinks)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAdfMappingDataflowNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfMappingDataflowNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The same duplicateMapping goes to the base call and to both collections, so every
            // copy made for this node passes through one map.
            DuplicateCollection(Sources, result.Sources, duplicateMapping);
            DuplicateCollection(Sinks, result.Sinks, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: a frameworkItem of another type throws InvalidCastException here, after
            // base.MergeFrom has run.
            var node = (AstAdfMappingDataflowNode)frameworkItem;
            MergeCollection(Sources, node.Sources, unboundReferences, mergeBoundXObjects);
            MergeCollection(Sinks, node.Sinks, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names match ordinally and case-sensitively. The collection objects this node holds
            // are returned, so changes made through the result affect this node.
            switch (propertyName)
            {
                case "Sources":
                    return Sources;
                case "Sinks":
                    return Sinks;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Sources are appended before Sinks. includeLeadingComma is passed by reference, so
            // its value flows from base.GetJson through Sources into Sinks.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Sources", Sources);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Sinks", Sinks);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfMappingDataflowNode;
            // A null or differently typed value returns false before the base comparison runs;
            // after that, Sinks is compared only when Sources already matches.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(Sources, node.Sources)
                && CollectionStructureEquals(Sinks, node.Sinks);
        }
    }
}
