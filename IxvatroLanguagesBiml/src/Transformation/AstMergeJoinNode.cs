/*
 * Represents a merge join step in the Biml model as a node with one setting, JoinType. It plugs
 * that setting into each of the base node's hooks: attribute parsing, Biml text and XML emission,
 * JSON output, name-based property lookup, duplication, merging and structural comparison. Every
 * override calls the base version and then handles JoinType, so base properties come first in each
 * output. The exceptions are ParseAttribute and GetPropertyValue, which handle JoinType themselves
 * and pass any other name down.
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
    public partial class AstMergeJoinNode : AstNode
    {
        /// <summary>
        /// Holds default(MergeJoinTransformJoinType) until a parsed attribute or an assignment sets
        /// it.
        /// </summary>
        private MergeJoinTransformJoinType _joinType;
        /// <summary>
        /// Handed by reference to SetValue with the property name on every JoinType assignment;
        /// nothing in this class reads it directly.
        /// </summary>
        private int _joinTypeSetCount;

        public AstMergeJoinNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("JoinType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MergeJoinTransformJoinType JoinType
        {
            get { return _joinType; }
            set { SetValue(ref _joinType, value, "JoinType", ref _joinTypeSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMergeJoinNode"; }
        }

        /// <summary>
        /// The markup element name, which differs from the class name that FriendlyTypeNameStatic
        /// returns.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "MergeJoin";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // ParseAttributeValue converts the attribute text to the enum and stores it through
            // the setter; any other attribute name falls through to the base parser.
            if (attribute.Name == "JoinType")
            {
                ParseAttributeValue<MergeJoinTransformJoinType>(attribute, "JoinType", value => JoinType = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Runs after the base attributes, so JoinType is written last; the enum's default is
            // passed to the emitter alongside the value.
            EmitAttribute(builder, "JoinType", JoinType, default(MergeJoinTransformJoinType));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Inside the initializer, XmlMapping on the right-hand side refers to this node, so
            // the empty copy keeps the source's property and element names; DuplicateInto fills in
            // values afterwards.
            return new AstMergeJoinNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type already
            // holds the base state when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMergeJoinNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.JoinType = JoinType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so another node type throws InvalidCastException, but only after the
            // base merge has run.
            var node = (AstMergeJoinNode)frameworkItem;
            JoinType = node.JoinType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "JoinType", JoinType);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "JoinType":
                    return JoinType;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "JoinType", JoinType, default(MergeJoinTransformJoinType));
        }

        public override bool StructureEquals(object value)
        {
            // The as-cast yields null both for null and for other types, so those return false
            // without reaching the base comparison.
            var node = value as AstMergeJoinNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(JoinType, node.JoinType);
        }
    }
}
