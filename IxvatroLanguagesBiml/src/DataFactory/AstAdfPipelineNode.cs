/*
 * Models a data factory pipeline as a named node that owns one collection of activities. Parsing
 * reads an "Activities" child element and builds items only from "Copy" elements, producing copy
 * activity nodes. Output, duplication, merging, lookup and comparison each call the base version
 * first and then deal with Activities. Duplication takes two steps: DuplicateHusk makes an empty
 * pipeline, and DuplicateInto copies the activities through the caller's duplicate mapping.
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
    public partial class AstAdfPipelineNode : AstNamedNode
    {
        /// <summary>
        /// Holds the pipeline's activities, typed to the activity base class; it is created once in
        /// the constructor under the name "Activities".
        /// </summary>
        private VulcanCollection<AstAdfActivityBaseNode> _activities;

        public AstAdfPipelineNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _activities = CreateCollection<AstAdfActivityBaseNode>("Activities");
        }

        /// <summary>
        /// "Copy" is the only element name bound for this collection, matching the factory used in
        /// ParseChild.
        /// </summary>
        [AstXNameBinding("Copy", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfActivityBaseNode> Activities
        {
            get { return _activities; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfPipelineNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Pipeline";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Activities", context))
            {
                // The factory maps "Copy" to a new copy activity parented to this pipeline; every
                // other element name gives null, which is handed back to ParseCollection.
                ParseCollection<AstAdfActivityBaseNode>(child, Activities, context, elementName => elementName == "Copy" ? new AstAdfCopyActivityNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of ||, so Activities are written even when the base
            // has already reported children.
            hasChildren = EmitCollection(builder, indentCount, "Activities", Activities) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Short-circuits: a pipeline with one activity returns true without asking the base.
            return Activities.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The returned list holds the inherited nodes first, then the activities in collection
            // order.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_activities != null)
            {
                foreach (AstAdfActivityBaseNode item in _activities)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names are carried over; the activities stay empty until
            // DuplicateInto runs.
            return new AstAdfPipelineNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfPipelineNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Activities are copied into the target's own collection using the same map that
            // base.DuplicateInto received.
            DuplicateCollection(Activities, result.Activities, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: a frameworkItem of another type throws InvalidCastException here, after
            // base.MergeFrom has run.
            var node = (AstAdfPipelineNode)frameworkItem;
            MergeCollection(Activities, node.Activities, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Returns the collection object this pipeline holds, so changes made through the
                // result reach this node.
                case "Activities":
                    return Activities;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Activities", Activities);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfPipelineNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Reached only when value is a pipeline and the base comparison has passed.
            return CollectionStructureEquals(Activities, node.Activities);
        }
    }
}
