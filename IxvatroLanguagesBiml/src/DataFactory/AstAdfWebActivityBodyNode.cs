/*
 * Models a Body element that groups three child collections: linked service references, dataset
 * references and key/value pairs. The constructor creates each collection once, and every other
 * member reaches them through the read-only properties. ParseChild maps the LinkedServices,
 * Datasets and KeyValues wrapper elements onto those collections. Emitting, JSON output,
 * duplication, merging, property lookup and structural comparison then walk the three in that same
 * order, and all of them except the child-node check call the base class first.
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
    public partial class AstAdfWebActivityBodyNode : AstNode
    {
        /// <summary>
        /// The three collection fields are assigned only in the constructor and never replaced
        /// here. The properties therefore keep returning the same instances that parsing,
        /// duplication and merging fill.
        /// </summary>
        private VulcanCollection<AstAdfLinkedServiceReferenceNode> _linkedServices;
        private VulcanCollection<AstAdfDatasetReferenceNode> _datasets;
        private VulcanCollection<AstAdfWebActivityKeyValueNode> _keyValues;

        public AstAdfWebActivityBodyNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each collection is created under the name of the property that exposes it, which is
            // also the key that GetPropertyValue and the JSON output use for it.
            _linkedServices = CreateCollection<AstAdfLinkedServiceReferenceNode>("LinkedServices");
            _datasets = CreateCollection<AstAdfDatasetReferenceNode>("Datasets");
            _keyValues = CreateCollection<AstAdfWebActivityKeyValueNode>("KeyValues");
        }

        /// <summary>
        /// The item element name in the binding, LinkedService, is the same name the ParseChild
        /// factory accepts inside the LinkedServices wrapper.
        /// </summary>
        [AstXNameBinding("LinkedService", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfLinkedServiceReferenceNode> LinkedServices
        {
            get { return _linkedServices; }
        }

        [AstXNameBinding("Dataset", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfDatasetReferenceNode> Datasets
        {
            get { return _datasets; }
        }

        [AstXNameBinding("KeyValue", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfWebActivityKeyValueNode> KeyValues
        {
            get { return _keyValues; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfWebActivityBodyNode"; }
        }

        /// <summary>
        /// The element name for this node is Body, while the C# type name stays
        /// AstAdfWebActivityBodyNode.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "Body";
        }

        /// <summary>
        /// Each wrapper is matched in turn, and the method returns right after filling its
        /// collection, so base.ParseChild only sees children that are none of the three wrappers.
        /// Each factory lambda creates an item, parented to this node, only for its matching item
        /// name and returns null for any other name.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "LinkedServices", context))
            {
                ParseCollection<AstAdfLinkedServiceReferenceNode>(child, LinkedServices, context, elementName => elementName == "LinkedService" ? new AstAdfLinkedServiceReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Datasets", context))
            {
                ParseCollection<AstAdfDatasetReferenceNode>(child, Datasets, context, elementName => elementName == "Dataset" ? new AstAdfDatasetReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "KeyValues", context))
            {
                ParseCollection<AstAdfWebActivityKeyValueNode>(child, KeyValues, context, elementName => elementName == "KeyValue" ? new AstAdfWebActivityKeyValueNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Each EmitCollection call sits on the left of || so it always runs. With the operands
        /// swapped, a true result from the base or an earlier collection would short-circuit and
        /// skip the later collections. The result is true if the base or any of the three calls
        /// returned true.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "LinkedServices", LinkedServices) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Datasets", Datasets) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "KeyValues", KeyValues) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// These are pure count checks, so short-circuiting is harmless, and the base check runs
        /// only when all three collections are empty. For example, one KeyValue with no other items
        /// returns true without asking the base.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return LinkedServices.Count > 0 || Datasets.Count > 0 || KeyValues.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Starts from the base list and appends linked services, then datasets, then key/values,
        /// each in collection order. A null field is skipped instead of being iterated.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_linkedServices != null)
            {
                foreach (AstAdfLinkedServiceReferenceNode item in _linkedServices)
                {
                    list.Add(item);
                }
            }
            if (_datasets != null)
            {
                foreach (AstAdfDatasetReferenceNode item in _datasets)
                {
                    list.Add(item);
                }
            }
            if (_keyValues != null)
            {
                foreach (AstAdfWebActivityKeyValueNode item in _keyValues)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node under the given parent that keeps only the XML property and
            // element names. Its collections start empty and are filled afterwards by
            // DuplicateInto.
            return new AstAdfWebActivityBodyNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, and a target of another type, or null,
            // then ends in ArgumentException. All three collections are copied with the same
            // original-to-copy mapping.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfWebActivityBodyNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DuplicateCollection(LinkedServices, result.LinkedServices, duplicateMapping);
            DuplicateCollection(Datasets, result.Datasets, duplicateMapping);
            DuplicateCollection(KeyValues, result.KeyValues, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so a non-null item of another type throws InvalidCastException after
            // the base merge has already run.
            var node = (AstAdfWebActivityBodyNode)frameworkItem;
            MergeCollection(LinkedServices, node.LinkedServices, unboundReferences, mergeBoundXObjects);
            MergeCollection(Datasets, node.Datasets, unboundReferences, mergeBoundXObjects);
            MergeCollection(KeyValues, node.KeyValues, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Keys are the C# property names, not the XML element names; any other name goes to
            // the base.
            switch (propertyName)
            {
                case "LinkedServices":
                    return LinkedServices;
                case "Datasets":
                    return Datasets;
                case "KeyValues":
                    return KeyValues;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base and each append, so each
            // writer can update it for the next. The keys follow the base output in the order
            // LinkedServices, Datasets, KeyValues.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "LinkedServices", LinkedServices);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Datasets", Datasets);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "KeyValues", KeyValues);
        }

        public override bool StructureEquals(object value)
        {
            // The as cast yields null for a null value or another type, which returns false before
            // the base check. The collections are then compared in order, and the first mismatch
            // skips the rest.
            var node = value as AstAdfWebActivityBodyNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(LinkedServices, node.LinkedServices)
                && CollectionStructureEquals(Datasets, node.Datasets)
                && CollectionStructureEquals(KeyValues, node.KeyValues);
        }
    }
}
