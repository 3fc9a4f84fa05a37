/*
 * Holds one annotation of a Biml node: its kind, an optional tag, and its text, which is the
 * element's own content rather than an attribute. These three properties pass through every path
 * the node supports: parsing attributes and content from XML, writing Biml and XML, JSON output,
 * duplication, merging, lookup by name and structural comparison. Most overrides also call the
 * base class, so members handled there are kept.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml
{
    public partial class AstAnnotationNode : AstNode
    {
        /// <summary>
        /// Each property has a counter beside its field, passed by ref to SetValue together with
        /// the property name. AnnotationType starts as Description, the same value passed as the
        /// default when emitting Biml and JSON.
        /// </summary>
        private AnnotationType _annotationType = AnnotationType.Description;
        private int _annotationTypeSetCount;
        private string _tag;
        private int _tagSetCount;
        private string _text;
        private int _textSetCount;

        public AstAnnotationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("AnnotationType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AnnotationType AnnotationType
        {
            get { return _annotationType; }
            set { SetValue(ref _annotationType, value, "AnnotationType", ref _annotationTypeSetCount); }
        }

        [AstXNameBinding("Tag", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Tag
        {
            get { return _tag; }
            set { SetValue(ref _tag, value, "Tag", ref _tagSetCount); }
        }

        /// <summary>
        /// Bound to the element itself rather than to an attribute; ParseSelf fills it from the
        /// element's text.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Text
        {
            get { return _text; }
            set { SetValue(ref _text, value, "Text", ref _textSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class's static of the same name, so the value returned
        /// depends on the type named in the call.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAnnotationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Annotation";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute is handled and returns at once; any other name goes to the
            // base parser.
            if (attribute.Name == "AnnotationType")
            {
                ParseAttributeValue<AnnotationType>(attribute, "AnnotationType", value => AnnotationType = value);
                return;
            }

            if (attribute.Name == "Tag")
            {
                ParseAttributeValue<string>(attribute, "Tag", value => Tag = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // Text is set first. Then this node and the property name "Text" are attached to the
            // XElement as LINQ to XML annotations, so code holding the element can reach this node
            // and its Text through XElement.Annotation.
            Text = GetElementText(selfElement);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Text");
            base.ParseSelf(selfElement, context);
        }

        protected override string GetBimlText()
        {
            return Text;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Any non-null Text counts as content, even an empty string, and short-circuiting then
            // skips the base check.
            return Text != null || base.HasAnyBimlChildNodes();
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Base attributes are written first, then AnnotationType and Tag, each with its
            // default as the last argument.
            EmitAttribute(builder, "AnnotationType", AnnotationType, AnnotationType.Description);
            EmitAttribute(builder, "Tag", Tag, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer sets properties on the XmlMapping the new node already has
            // rather than assigning a new one. Only the property and element names are copied; the
            // three values are left to DuplicateInto.
            return new AstAnnotationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type ends in
            // ArgumentException after that copy.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAnnotationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.AnnotationType = AnnotationType;
            result.Tag = Tag;
            result.Text = Text;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a source of another type throws InvalidCastException. All
            // three values are copied as they are, nulls included, replacing this node's values.
            var node = (AstAnnotationNode)frameworkItem;
            AnnotationType = node.AnnotationType;
            Tag = node.Tag;
            Text = node.Text;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // After the base class has had its turn, the requested name is passed to the helpers
            // together with each of this node's own property names.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "AnnotationType", AnnotationType);
            EmitAttributeXml(propertyName, "Tag", Tag);
            EmitTextXml(propertyName, "Text", Text);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names match exactly and case-sensitively; any other name is looked up by the base
            // class.
            switch (propertyName)
            {
                case "AnnotationType":
                    return AnnotationType;
                case "Tag":
                    return Tag;
                case "Text":
                    return Text;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Base members are appended first; includeLeadingComma is passed by ref so the comma
            // state carries from the base output through each appended value.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AnnotationType", AnnotationType, AnnotationType.Description);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Tag", Tag, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Text", Text, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAnnotationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static object.Equals handles nulls and compares the boxed enum by value and
            // strings by content; a null Tag and an empty Tag differ.
            return Equals(AnnotationType, node.AnnotationType)
                && Equals(Tag, node.Tag)
                && Equals(Text, node.Text);
        }
    }
}
