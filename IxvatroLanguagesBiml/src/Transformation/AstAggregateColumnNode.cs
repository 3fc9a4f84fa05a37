/*
 * Adds an Operation setting to a dataflow column mapping and carries it through parsing, Biml and
 * XML output, duplication, merging, lookup by name, JSON and structural comparison. Most overrides
 * run the base step first and then handle Operation, so inherited values are processed before it;
 * ParseAttribute and GetPropertyValue instead check for Operation themselves and pass every other
 * name to the base.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    /// <summary>
    /// A column of an aggregate output path: the column mapping plus the operation that computes it.
    /// </summary>
    public partial class AstAggregateColumnNode : AstDataflowColumnMappingNode
    {
        /// <summary>
        /// Backing value for Operation, written only through SetValue in the setter.
        /// </summary>
        private AggregateTransformOperation _operation;
        /// <summary>
        /// Passed by reference to SetValue on each assignment of Operation; no other code here
        /// reads it.
        /// </summary>
        private int _operationSetCount;

        public AstAggregateColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Binds the XML attribute named Operation to this property.
        /// </summary>
        [AstXNameBinding("Operation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AggregateTransformOperation Operation
        {
            get { return _operation; }
            set { SetValue(ref _operation, value, "Operation", ref _operationSetCount); }
        }

        /// <summary>
        /// Hides the base's static name with this type's own.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAggregateColumnNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Operation is handled here and returns, so the base never sees it; all other
            // attributes fall through to the base.
            if (attribute.Name == "Operation")
            {
                // The parsed value goes through the property setter, so it passes through SetValue
                // like any other assignment.
                ParseAttributeValue<AggregateTransformOperation>(attribute, "Operation", value => Operation = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so Operation follows them in the output; the
            // enum's default is passed as the reference value.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Operation", Operation, default(AggregateTransformOperation));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Makes an empty node of this type under the new parent, copying only the XML mapping
            // names; content comes from DuplicateInto.
            return new AstAggregateColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of another type has already
            // received the base's values when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAggregateColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Operation = Operation;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast: a source of another type throws InvalidCastException rather than being
            // skipped.
            var node = (AstAggregateColumnNode)frameworkItem;
            // The source's Operation always replaces this node's value, even when the source holds
            // the default.
            Operation = node.Operation;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Operation is emitted after the base has handled the given property name.
            EmitAttributeXml(propertyName, "Operation", Operation);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Names are matched exactly, including case; the enum comes back boxed as object.
                case "Operation":
                    return Operation;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is passed by reference through both calls, so the comma state
            // the base leaves behind decides whether the Operation entry gets a leading comma.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Operation", Operation, default(AggregateTransformOperation));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAggregateColumnNode;
            // A null, a different type or any mismatch in base fields fails before Operation is
            // compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Equals on two boxed values of the same enum compares their values.
            return Equals(Operation, node.Operation);
        }
    }
}
