using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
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
        private AstMeasureGroupMetadataNode _fact;
        private int _factSetCount;
        private VulcanCollection<AstMeasureNode> _measures;
        private VulcanCollection<AstCubeDimensionBindingBaseNode> _dimensionBindings;

        public AstCubeMeasureGroupNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _measures = CreateCollection<AstMeasureNode>("Measures");
            _dimensionBindings = CreateCollection<AstCubeDimensionBindingBaseNode>("DimensionBindings");
        }

        [AstXNameBinding("FactName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstMeasureGroupMetadataNode Fact
        {
            get { return _fact; }
            set
            {
                SetReference(ref _fact, value, "Fact", ref _factSetCount);
                OnFactChanged();
            }
        }

        partial void OnFactChanged();

        [AstXNameBinding("Measure", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstMeasureNode> Measures
        {
            get { return _measures; }
        }

        [AstXNameBinding("RegularBinding", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCubeDimensionRegularBindingNode))]
        [AstXNameBinding("ReferenceBinding", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCubeDimensionReferenceBindingNode))]
        public VulcanCollection<AstCubeDimensionBindingBaseNode> DimensionBindings
        {
            get { return _dimensionBindings; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeMeasureGroupNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MeasureGroup";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "FactName")
            {
                AddUnboundReference("Fact", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Measures", context))
            {
                ParseCollection<AstMeasureNode>(child, Measures, context, elementName => elementName == "Measure" ? new AstMeasureNode(this) : null);
                return;
            }

            if (IsElement(child, "DimensionBindings", context))
            {
                ParseCollection<AstCubeDimensionBindingBaseNode>(child, DimensionBindings, context, CreateAstCubeDimensionBindingBaseNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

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
                Fact = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "FactName", Fact);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Measures", Measures) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "DimensionBindings", DimensionBindings) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Measures.Count > 0 || DimensionBindings.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_measures != null)
            {
                foreach (AstMeasureNode item in _measures)
                {
                    list.Add(item);
                }
            }
            if (_dimensionBindings != null)
            {
                foreach (AstCubeDimensionBindingBaseNode item in _dimensionBindings)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstCubeMeasureGroupNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubeMeasureGroupNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Fact = DuplicateReference(Fact, duplicateMapping);
            DuplicateCollection(Measures, result.Measures, duplicateMapping);
            DuplicateCollection(DimensionBindings, result.DimensionBindings, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Fact":
                    return Fact;
                case "Measures":
                    return Measures;
                case "DimensionBindings":
                    return DimensionBindings;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Fact", Fact);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Measures", Measures);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "DimensionBindings", DimensionBindings);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCubeMeasureGroupNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Fact, node.Fact)
                && CollectionStructureEquals(Measures, node.Measures)
                && CollectionStructureEquals(DimensionBindings, node.DimensionBindings);
        }
    }
}
