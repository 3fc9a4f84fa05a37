/*
 * Models a for-loop container task node that carries three optional expression strings: counting,
 * initializer and loop test. The strings are stored as text and never evaluated in this class.
 * Attributes of the same names are parsed into the properties, and each serializer (BIML attribute
 * fragment, XML, JSON) writes them after the container base in one fixed alphabetical order.
 * Duplication is split in two: DuplicateHusk creates an empty node of this type, and DuplicateInto
 * copies the three strings. MergeFrom copies them from another node of this type. Because there
 * are no reference properties, BindReference, ForceNull and Validate are not overridden here.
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
    public partial class AstForLoopContainerTaskNode : AstContainerTaskBaseNode
    {
        /// <summary>
        /// Raw expression text. It stays null until set, and null is also the default passed to the
        /// BIML and JSON emitters.
        /// </summary>
        private string _countingExpression;
        /// <summary>
        /// Each set counter is passed by ref to SetValue alongside its field and is read nowhere
        /// else in this file.
        /// </summary>
        private int _countingExpressionSetCount;
        private string _initializerExpression;
        private int _initializerExpressionSetCount;
        private string _loopTestExpression;
        private int _loopTestExpressionSetCount;

        /// <summary>
        /// The constructor body is empty, so all three expressions start as null and all counters
        /// start at 0.
        /// </summary>
        public AstForLoopContainerTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("CountingExpression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CountingExpression
        {
            get { return _countingExpression; }
            // Each setter hands its field and its counter by ref to SetValue. These properties
            // declare no change hook, unlike the reference properties in the other node classes.
            set { SetValue(ref _countingExpression, value, "CountingExpression", ref _countingExpressionSetCount); }
        }

        [AstXNameBinding("InitializerExpression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string InitializerExpression
        {
            get { return _initializerExpression; }
            set { SetValue(ref _initializerExpression, value, "InitializerExpression", ref _initializerExpressionSetCount); }
        }

        [AstXNameBinding("LoopTestExpression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string LoopTestExpression
        {
            get { return _loopTestExpression; }
            set { SetValue(ref _loopTestExpression, value, "LoopTestExpression", ref _loopTestExpressionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForLoopContainerTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The element name used in markup differs from the class name that
            // FriendlyTypeNameStatic returns.
            return "ForLoopContainerTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Comparing an XName to a string converts the string to an XName with no namespace, so
            // only an attribute without a namespace matches.
            if (attribute.Name == "CountingExpression")
            {
                // No expression syntax is checked in this class; the parsed string is handed
                // straight to the setter.
                ParseAttributeValue<string>(attribute, "CountingExpression", value => CountingExpression = value);
                return;
            }

            if (attribute.Name == "InitializerExpression")
            {
                ParseAttributeValue<string>(attribute, "InitializerExpression", value => InitializerExpression = value);
                return;
            }

            if (attribute.Name == "LoopTestExpression")
            {
                ParseAttributeValue<string>(attribute, "LoopTestExpression", value => LoopTestExpression = value);
                return;
            }

            // Attributes not matched here are passed to the container base.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The three attributes are emitted in alphabetical order, each with null as its
            // default.
            EmitAttribute(builder, "CountingExpression", CountingExpression, null);
            EmitAttribute(builder, "InitializerExpression", InitializerExpression, null);
            EmitAttribute(builder, "LoopTestExpression", LoopTestExpression, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates a node of this type under the new parent that keeps only the XML mapping
            // names. The expressions are filled in by DuplicateInto.
            return new AstForLoopContainerTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check. A wrong target is already partly written
            // when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstForLoopContainerTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The copy shares the same string instances, which are immutable.
            result.CountingExpression = CountingExpression;
            result.InitializerExpression = InitializerExpression;
            result.LoopTestExpression = LoopTestExpression;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException instead of
            // the ArgumentException used in DuplicateInto.
            var node = (AstForLoopContainerTaskNode)frameworkItem;
            // Null values in the source are copied over too, replacing any expression this node
            // held.
            CountingExpression = node.CountingExpression;
            InitializerExpression = node.InitializerExpression;
            LoopTestExpression = node.LoopTestExpression;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The requested propertyName is passed to each helper together with that helper's own
            // property name.
            EmitAttributeXml(propertyName, "CountingExpression", CountingExpression);
            EmitAttributeXml(propertyName, "InitializerExpression", InitializerExpression);
            EmitAttributeXml(propertyName, "LoopTestExpression", LoopTestExpression);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Known names return the expression string, which may be null. Any other name is
            // answered by the container base.
            switch (propertyName)
            {
                case "CountingExpression":
                    return CountingExpression;
                case "InitializerExpression":
                    return InitializerExpression;
                case "LoopTestExpression":
                    return LoopTestExpression;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is threaded by ref through the base call and each append, in the
            // same order as the BIML output.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CountingExpression", CountingExpression, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "InitializerExpression", InitializerExpression, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LoopTestExpression", LoopTestExpression, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstForLoopContainerTaskNode;
            // The as-cast also accepts subclasses. A null or other-typed value, or a base
            // mismatch, ends the comparison with false.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Each string is compared with the two-argument Equals, and the first mismatch stops
            // the chain.
            return Equals(CountingExpression, node.CountingExpression)
                && Equals(InitializerExpression, node.InitializerExpression)
                && Equals(LoopTestExpression, node.LoopTestExpression);
        }
    }
}
