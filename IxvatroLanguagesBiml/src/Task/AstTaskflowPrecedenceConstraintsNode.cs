/*
 * Models a set of precedence constraint inputs combined by one logical operator, And by default.
 * The constructor creates the Inputs collection, and ParseChild fills it from an Inputs element
 * whose Input children become AstTaskflowInputPathNode instances parented to this node. That
 * parent link matters: each input derives its default SsisObjectName from its position in this
 * collection, so reordering Inputs changes the names of unnamed constraints. The duplicate, merge,
 * JSON and equality members run the base version first and then handle LogicalType and Inputs.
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
    public partial class AstTaskflowPrecedenceConstraintsNode : AstNode
    {
        /// <summary>
        /// And is also the default argument passed to EmitAttribute and AppendJsonValue below, so
        /// change them together.
        /// </summary>
        private LogicalOperationType _logicalType = LogicalOperationType.And;
        private int _logicalTypeSetCount;
        private VulcanCollection<AstTaskflowInputPathNode> _inputs;

        public AstTaskflowPrecedenceConstraintsNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Created once here and never reassigned in this class. The name "Inputs" matches the
            // property and the key used by GetPropertyValue and GetJson.
            _inputs = CreateCollection<AstTaskflowInputPathNode>("Inputs");
        }

        [AstXNameBinding("LogicalType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public LogicalOperationType LogicalType
        {
            get { return _logicalType; }
            set { SetValue(ref _logicalType, value, "LogicalType", ref _logicalTypeSetCount); }
        }

        /// <summary>
        /// Bound to Input child elements. The property has no setter, so callers change the
        /// collection's contents, not the collection itself.
        /// </summary>
        [AstXNameBinding("Input", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTaskflowInputPathNode> Inputs
        {
            get { return _inputs; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTaskflowPrecedenceConstraintsNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "PrecedenceConstraints";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "LogicalType")
            {
                ParseAttributeValue<LogicalOperationType>(attribute, "LogicalType", value => LogicalType = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Inputs", context))
            {
                // Only elements named Input get a node. The factory passes this as the parent,
                // which DefaultSsisObjectName relies on to find the input's index.
                ParseCollection<AstTaskflowInputPathNode>(child, Inputs, context, elementName => elementName == "Input" ? new AstTaskflowInputPathNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "LogicalType", LogicalType, LogicalOperationType.And);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits to the left of || so it always runs; if hasChildren came first,
            // a true base result would skip emitting the inputs.
            hasChildren = EmitCollection(builder, indentCount, "Inputs", Inputs) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Must agree with GetBimlChildFragment: any input at all means child content exists.
            return Inputs.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // The inputs are appended after the base's nodes, in collection order.
            if (_inputs != null)
            {
                foreach (AstTaskflowInputPathNode item in _inputs)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstTaskflowPrecedenceConstraintsNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTaskflowPrecedenceConstraintsNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.LogicalType = LogicalType;
            // The same mapping is passed on, so references inside the duplicated inputs can be
            // translated against it.
            DuplicateCollection(Inputs, result.Inputs, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type fails with InvalidCastException rather
            // than the ArgumentException used by DuplicateInto.
            var node = (AstTaskflowPrecedenceConstraintsNode)frameworkItem;
            LogicalType = node.LogicalType;
            // unboundReferences and mergeBoundXObjects are passed straight through to the
            // collection merge.
            MergeCollection(Inputs, node.Inputs, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only LogicalType is emitted here; Inputs has no entry in this method.
            EmitAttributeXml(propertyName, "LogicalType", LogicalType);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "LogicalType":
                    return LogicalType;
                case "Inputs":
                    return Inputs;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LogicalType", LogicalType, LogicalOperationType.And);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Inputs", Inputs);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTaskflowPrecedenceConstraintsNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // LogicalType is compared by value and Inputs with CollectionStructureEquals, so both
            // must match for the nodes to be equal.
            return Equals(LogicalType, node.LogicalType)
                && CollectionStructureEquals(Inputs, node.Inputs);
        }
    }
}
