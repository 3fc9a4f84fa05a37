/*
 * Models an output path of a dataflow component as a named node with two properties: an
 * error-output flag and a string path identifier. Both properties follow every route the node
 * supports. XML attribute parsing reads them, Biml and XML emission write them, and JSON output
 * appends them. Duplication and merging copy them, and structural comparison checks them. Each
 * override calls the base implementation first, so inherited members are handled before these two.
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
    public partial class AstDataflowOutputPathNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for IsErrorOutput; the counter beside it is handed to SetValue by
        /// reference on every assignment.
        /// </summary>
        private bool _isErrorOutput;
        private int _isErrorOutputSetCount;
        /// <summary>
        /// Backing field for PipelinePathRefId, paired with its own set counter in the same way.
        /// </summary>
        private string _pipelinePathRefId;
        private int _pipelinePathRefIdSetCount;

        public AstDataflowOutputPathNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("IsErrorOutput", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsErrorOutput
        {
            get { return _isErrorOutput; }
            // Goes through SetValue instead of writing the field, passing the property name and
            // this property's counter.
            set { SetValue(ref _isErrorOutput, value, "IsErrorOutput", ref _isErrorOutputSetCount); }
        }

        [AstXNameBinding("PipelinePathRefId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PipelinePathRefId
        {
            get { return _pipelinePathRefId; }
            set { SetValue(ref _pipelinePathRefId, value, "PipelinePathRefId", ref _pipelinePathRefIdSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            // The new modifier hides the base class's static member of the same name, since static
            // members cannot be overridden.
            get { return "AstDataflowOutputPathNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The schema element name differs from the type name: this node maps to an element
            // called OutputPath.
            return "OutputPath";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Attributes are matched by exact name; a recognised one is parsed and returns early
            // so the base parser never sees it. For example IsErrorOutput="true" is parsed as a
            // bool and stored through the property setter.
            if (attribute.Name == "IsErrorOutput")
            {
                ParseAttributeValue<bool>(attribute, "IsErrorOutput", value => IsErrorOutput = value);
                return;
            }

            if (attribute.Name == "PipelinePathRefId")
            {
                ParseAttributeValue<string>(attribute, "PipelinePathRefId", value => PipelinePathRefId = value);
                return;
            }

            // Any attribute not named above falls through to the base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each value is paired with its default, false for the flag and null for the
            // identifier.
            EmitAttribute(builder, "IsErrorOutput", IsErrorOutput, default(bool));
            EmitAttribute(builder, "PipelinePathRefId", PipelinePathRefId, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node carrying only the XML mapping's property and element names;
            // the property values are copied separately in DuplicateInto.
            return new AstDataflowOutputPathNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the inherited state when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDataflowOutputPathNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // A bool and a string are assigned as they are, with no lookup in duplicateMapping.
            result.IsErrorOutput = IsErrorOutput;
            result.PipelinePathRefId = PipelinePathRefId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: an item of another type throws InvalidCastException, after the base
            // merge has already run.
            var node = (AstDataflowOutputPathNode)frameworkItem;
            // Source values overwrite the current ones unconditionally, including a null
            // identifier.
            IsErrorOutput = node.IsErrorOutput;
            PipelinePathRefId = node.PipelinePathRefId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "IsErrorOutput", IsErrorOutput);
            EmitAttributeXml(propertyName, "PipelinePathRefId", PipelinePathRefId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Names are compared as exact, case-sensitive strings; unknown names are answered
                // by the base.
                case "IsErrorOutput":
                    return IsErrorOutput;
                case "PipelinePathRefId":
                    return PipelinePathRefId;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is passed by ref, so each appended value sees the comma state
            // left by the previous one.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsErrorOutput", IsErrorOutput, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PipelinePathRefId", PipelinePathRefId, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDataflowOutputPathNode;
            // The as-cast yields null for null or for another type, and the short-circuit then
            // returns false without calling the base comparison.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals compares the boxed bools by value and the strings by content,
            // and treats two nulls as equal.
            return Equals(IsErrorOutput, node.IsErrorOutput)
                && Equals(PipelinePathRefId, node.PipelinePathRefId);
        }
    }
}
