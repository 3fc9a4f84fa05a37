/*
 * Abstract base for a file inside a script project. Path comes from an attribute, and Text is the
 * element's own content. ParseSelf reads that content and annotates the source element with this
 * node and the property name "Text". Path is required according to its set counter, not its value,
 * and MergeFrom copies that counter so the merged node validates the same way as its source.
 * Derived types supply the element name and DuplicateHusk, while DuplicateInto here copies both
 * strings onto the husk.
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Script
{
    public abstract partial class AstScriptProjectFileBaseNode : AstNode
    {
        /// <summary>
        /// The set counters travel with the fields into SetValue. _pathSetCount is also read by
        /// Validate and copied by MergeFrom.
        /// </summary>
        private string _path;
        private int _pathSetCount;
        private string _text;
        private int _textSetCount;

        protected AstScriptProjectFileBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Path", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string Path
        {
            get { return _path; }
            set { SetValue(ref _path, value, "Path", ref _pathSetCount); }
        }

        /// <summary>
        /// "__self" with SchemaType.Self binds Text to the element's inner text rather than to an
        /// attribute.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Text
        {
            get { return _text; }
            set { SetValue(ref _text, value, "Text", ref _textSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstScriptProjectFileBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Path")
            {
                ParseAttributeValue<string>(attribute, "Path", value => Path = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // Text is taken from the element body. The two annotations then tie the XElement back
            // to this node and to the Text property.
            Text = GetElementText(selfElement);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Text");
            base.ParseSelf(selfElement, context);
        }

        /// <summary>
        /// Text is returned as the element's body when Biml is produced.
        /// </summary>
        protected override string GetBimlText()
        {
            return Text;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-null Text, even an empty string, counts as child content. Only null counts as
            // no content.
            return Text != null || base.HasAnyBimlChildNodes();
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Path is emitted with null passed as its default.
            EmitAttribute(builder, "Path", Path, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The check is whether Path was ever assigned, judged by its counter, not whether it
            // is null or empty.
            if (_pathSetCount < 1)
            {
                ReportRequired(validationReporter, "Path");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstScriptProjectFileBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Path = Path;
            result.Text = Text;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstScriptProjectFileBaseNode)frameworkItem;
            Path = node.Path;
            // The counter is overwritten after the setter runs, so the target ends up with the
            // source's counter rather than whatever the setter left.
            _pathSetCount = node._pathSetCount;
            Text = node.Text;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Path", Path);
            // Text is emitted as element text, not as an attribute.
            EmitTextXml(propertyName, "Text", Text);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Path":
                    return Path;
                case "Text":
                    return Text;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Path", Path, null);
            // Both strings are passed with null as their default for JSON output.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Text", Text, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstScriptProjectFileBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Both paths and texts are compared with ordinal, case-sensitive string equality, so
            // "a.cs" and "A.cs" count as different files.
            return Equals(Path, node.Path)
                && Equals(Text, node.Text);
        }
    }
}
