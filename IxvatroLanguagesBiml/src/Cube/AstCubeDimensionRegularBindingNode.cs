/*
 * Models a regular dimension binding inside a cube measure group. It holds one optional reference
 * to an attribute node as its granularity, plus an ordered collection of measure group column
 * nodes. Parsing queues the GranularityAttributeName attribute under the key
 * "GranularityAttribute", and BindReference later resolves that key through the symbol table and
 * assigns the property. The same string key is tested in ForceNull, GetPropertyValue,
 * EmitXmlForProperty and the JSON output, so renaming it means renaming it everywhere. Copying
 * takes two steps: DuplicateHusk makes an empty node and DuplicateInto fills it. MergeFrom instead
 * takes the source's reference object as is and merges the collection in place.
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
    public partial class AstCubeDimensionRegularBindingNode : AstCubeDimensionBindingBaseNode
    {
        /// <summary>
        /// Backing field for GranularityAttribute. It is null until BindReference, MergeFrom,
        /// DuplicateInto or a caller sets the property.
        /// </summary>
        private AstAttributeNode _granularityAttribute;
        /// <summary>
        /// Passed by ref to SetReference together with the reference field on every set, so
        /// SetReference can update it. No other member of this class reads it.
        /// </summary>
        private int _granularityAttributeSetCount;
        private VulcanCollection<AstCubeMeasureGroupColumnNode> _measureGroupColumns;

        public AstCubeDimensionRegularBindingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Created once here and exposed without a setter, so parsing, duplication and merging
            // all work on this same instance, named "MeasureGroupColumns".
            _measureGroupColumns = CreateCollection<AstCubeMeasureGroupColumnNode>("MeasureGroupColumns");
        }

        [AstXNameBinding("GranularityAttributeName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstAttributeNode GranularityAttribute
        {
            get { return _granularityAttribute; }
            set
            {
                // The assignment goes through SetReference rather than writing the field directly,
                // and the change hook runs only after SetReference returns.
                SetReference(ref _granularityAttribute, value, "GranularityAttribute", ref _granularityAttributeSetCount);
                OnGranularityAttributeChanged();
            }
        }

        /// <summary>
        /// Partial hook declared without a body here. The compiler drops the call in the setter
        /// unless some part of the partial class supplies an implementation.
        /// </summary>
        partial void OnGranularityAttributeChanged();

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeMeasureGroupColumnNode> MeasureGroupColumns
        {
            get { return _measureGroupColumns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeDimensionRegularBindingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name used when this node is written as Biml. It matches the "RegularBinding"
            // case that AstCubeMeasureGroupNode uses to create this type.
            return "RegularBinding";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "GranularityAttributeName")
            {
                // The attribute value is not looked up here but queued under
                // "GranularityAttribute", the same key BindReference tests. The return keeps
                // base.ParseAttribute from also handling it.
                AddUnboundReference("GranularityAttribute", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "MeasureGroupColumns", context))
            {
                // Only child elements named "Column" produce a node, parented to this binding. Any
                // other name makes the factory return null, and ParseCollection decides what
                // happens next.
                ParseCollection<AstCubeMeasureGroupColumnNode>(child, MeasureGroupColumns, context, elementName => elementName == "Column" ? new AstCubeMeasureGroupColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "GranularityAttribute")
            {
                // If the lookup finds nothing, control falls through to the base call instead of
                // assigning null. The method returns true only when a matching AstAttributeNode
                // was found and assigned.
                AstAttributeNode referenceValue = LookupReference<AstAttributeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    GranularityAttribute = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "GranularityAttribute")
            {
                // There is no return after clearing, so the base class still receives every
                // property name, including this one.
                GranularityAttribute = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Emitted after the inherited attributes, so GranularityAttributeName follows them in
            // the output.
            EmitReferenceAttribute(builder, "GranularityAttributeName", GranularityAttribute);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is the left operand so it always runs. Written the other way round, a
            // true result from the base would short-circuit and the columns would never be
            // written. For example, with base true and an empty collection the result is still
            // true.
            hasChildren = EmitCollection(builder, indentCount, "MeasureGroupColumns", MeasureGroupColumns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Checks the local collection first and asks the base only when it is empty.
            return MeasureGroupColumns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Column nodes are appended after the base entries, in collection order. The null test
            // means a missing collection adds nothing.
            if (_measureGroupColumns != null)
            {
                foreach (AstCubeMeasureGroupColumnNode item in _measureGroupColumns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer sets PropertyName and XmlElementName on the new node's
            // existing XmlMapping object, copying them from this node. Every other property is
            // left for DuplicateInto.
            return new AstCubeDimensionRegularBindingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so a wrong target type throws only after
            // the base part has already been written into it.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubeDimensionRegularBindingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DuplicateReference is given duplicateMapping, and the columns are duplicated into
            // the target's existing collection rather than a new one.
            result.GranularityAttribute = DuplicateReference(GranularityAttribute, duplicateMapping);
            DuplicateCollection(MeasureGroupColumns, result.MeasureGroupColumns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so a source of another type throws InvalidCastException after
            // base.MergeFrom has already run. The reference is then assigned as the same object,
            // not a copy.
            var node = (AstCubeDimensionRegularBindingNode)frameworkItem;
            GranularityAttribute = node.GranularityAttribute;
            MergeCollection(MeasureGroupColumns, node.MeasureGroupColumns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only the reference property is passed on, together with the requested name.
            // MeasureGroupColumns has no branch in this method.
            EmitReferenceXml(propertyName, "GranularityAttribute", "GranularityAttributeName", GranularityAttribute);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "GranularityAttribute":
                    return GranularityAttribute;
                case "MeasureGroupColumns":
                    return MeasureGroupColumns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is passed by ref so each appender can change it for the next
            // one. Output order is base properties, then GranularityAttribute, then
            // MeasureGroupColumns.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "GranularityAttribute", GranularityAttribute);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "MeasureGroupColumns", MeasureGroupColumns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCubeDimensionRegularBindingNode;
            // Returns false for null or a different type before asking the base. After that, the
            // && chain stops at the first reference or collection that differs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(GranularityAttribute, node.GranularityAttribute)
                && CollectionStructureEquals(MeasureGroupColumns, node.MeasureGroupColumns);
        }
    }
}
