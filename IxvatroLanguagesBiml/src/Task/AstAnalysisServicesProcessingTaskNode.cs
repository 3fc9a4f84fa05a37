/*
 * Models a task node that owns an ordered collection of processing configurations, each built as
 * one of four subtypes chosen by element name. Parsing reads a ProcessingConfigurations wrapper
 * element and hands each child to a factory switch. Emission, duplication, merging and JSON output
 * run the base class step first and then handle the collection. The collection object is created
 * once in the constructor and exposed through a getter only, so callers change its contents rather
 * than replace it.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstAnalysisServicesProcessingTaskNode : AstTaskNode
    {
        /// <summary>
        /// Assigned only in the constructor, through CreateCollection with the name
        /// "ProcessingConfigurations", the same name that ParseChild, EmitCollection and
        /// GetPropertyValue use.
        /// </summary>
        private VulcanCollection<AstProcessingConfigurationNode> _processingConfigurations;

        public AstAnalysisServicesProcessingTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _processingConfigurations = CreateCollection<AstProcessingConfigurationNode>("ProcessingConfigurations");
        }

        /// <summary>
        /// Each binding maps a child element name to the subtype it produces; these four pairs line
        /// up with the cases in CreateAstProcessingConfigurationNodeItem, which does the actual
        /// construction during parsing, so adding a subtype means changing both.
        /// </summary>
        [AstXNameBinding("CubeProcessingConfiguration", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCubeProcessingConfigurationNode))]
        [AstXNameBinding("DimensionProcessingConfiguration", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDimensionProcessingConfigurationNode))]
        [AstXNameBinding("MeasureGroupProcessingConfiguration", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMeasureGroupProcessingConfigurationNode))]
        [AstXNameBinding("PartitionProcessingConfiguration", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPartitionProcessingConfigurationNode))]
        public VulcanCollection<AstProcessingConfigurationNode> ProcessingConfigurations
        {
            get { return _processingConfigurations; }
        }

        /// <summary>
        /// The new modifier hides the base class's static of the same name; this one returns the
        /// class name, whereas GetSchemaLocalName returns the element name
        /// AnalysisServicesProcessingTask.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAnalysisServicesProcessingTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "AnalysisServicesProcessingTask";
        }

        /// <summary>
        /// Only a child named ProcessingConfigurations is taken here, and its own children are
        /// built one by one through the factory into the existing collection; the early return
        /// keeps the base parser from also handling the wrapper, and every other child goes to the
        /// base.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ProcessingConfigurations", context))
            {
                ParseCollection<AstProcessingConfigurationNode>(child, ProcessingConfigurations, context, CreateAstProcessingConfigurationNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Factory for ParseCollection: a known element name yields a new node whose parent is this
        /// task, for example "PartitionProcessingConfiguration" gives an
        /// AstPartitionProcessingConfigurationNode. Any other name, including a differently cased
        /// one, returns null, and ParseCollection decides what happens then.
        /// </summary>
        private AstProcessingConfigurationNode CreateAstProcessingConfigurationNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "CubeProcessingConfiguration":
                    return new AstCubeProcessingConfigurationNode(this);
                case "DimensionProcessingConfiguration":
                    return new AstDimensionProcessingConfigurationNode(this);
                case "MeasureGroupProcessingConfiguration":
                    return new AstMeasureGroupProcessingConfigurationNode(this);
                case "PartitionProcessingConfiguration":
                    return new AstPartitionProcessingConfigurationNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The collection call sits on the left of || so it always runs; reversed, short-circuiting
        /// would skip emitting the configurations whenever the base had returned true. The result
        /// is true if either call returned true.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "ProcessingConfigurations", ProcessingConfigurations) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// True as soon as one configuration exists; the base is consulted only when the collection
        /// is empty.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return ProcessingConfigurations.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Extends the list the base returned, appending every configuration in collection order
        /// after the nodes already in it.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_processingConfigurations != null)
            {
                foreach (AstProcessingConfigurationNode item in _processingConfigurations)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds an empty node of this type under parentItem, copying only the XML property and
        /// element names; the configurations are filled in afterwards by DuplicateInto, so the two
        /// calls go together.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAnalysisServicesProcessingTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target that is null or of another type fails the as-cast and raises
            // ArgumentException, after the base copy has already run.
            var result = targetItem as AstAnalysisServicesProcessingTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DuplicateCollection(ProcessingConfigurations, result.ProcessingConfigurations, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // The direct cast throws InvalidCastException for any other node type; the collections
            // are combined through MergeCollection with the same unbound references and flag the
            // base received.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstAnalysisServicesProcessingTaskNode)frameworkItem;
            MergeCollection(ProcessingConfigurations, node.ProcessingConfigurations, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only "ProcessingConfigurations" is answered here, returning the collection object
            // itself; every other name, matched case-sensitively, falls to the base.
            switch (propertyName)
            {
                case "ProcessingConfigurations":
                    return ProcessingConfigurations;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference, so the collection append receives the
            // value the base left in it; the collection is written after all base properties.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ProcessingConfigurations", ProcessingConfigurations);
        }

        public override bool StructureEquals(object value)
        {
            // The as-cast returns null for a different type or null input, giving false before any
            // comparison; otherwise the base must agree and the two collections must be
            // structurally equal.
            var node = value as AstAnalysisServicesProcessingTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(ProcessingConfigurations, node.ProcessingConfigurations);
        }
    }
}
