/*
 * Abstract dataset base that adds two optional child elements: a Format child and a Compression
 * child. The Format child may be written as TextFormat, DelimitedTextFormat or AvroFormat and is
 * stored under the shared AstAdfFormatBaseNode type. During parsing, a private factory picks the
 * concrete format class from the element name. Every other override runs the base version first
 * and then handles the two children with child helpers such as SetChild, DuplicateChild,
 * MergeChild and ChildStructureEquals rather than plain value assignment. Format and Compression
 * are the single slots that all of these read and write.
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
    public abstract partial class AstAdfFormatCompressionDatasetBaseNode : AstAdfDatasetBaseNode
    {
        /// <summary>
        /// Current format child, held as the shared base type; its counter goes to SetChild with
        /// it.
        /// </summary>
        private AstAdfFormatBaseNode _format;
        private int _formatSetCount;
        /// <summary>
        /// Current compression child; its counter goes to SetChild with it.
        /// </summary>
        private AstAdfFileCompressionNode _compression;
        private int _compressionSetCount;

        protected AstAdfFormatCompressionDatasetBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Three bindings share one property. Each ties an element name to the subtype named in
        /// SubtypeOverride, so any of the three elements fills the same Format slot.
        /// </summary>
        [AstXNameBinding("TextFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfTextFormatNode))]
        [AstXNameBinding("DelimitedTextFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfDelimitedTextFormatNode))]
        [AstXNameBinding("AvroFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfAvroFormatNode))]
        public AstAdfFormatBaseNode Format
        {
            get { return _format; }
            set { SetChild(ref _format, value, "Format", ref _formatSetCount); }
        }

        [AstXNameBinding("Compression", PropertyRole.Definition, SchemaType.Child, false)]
        public AstAdfFileCompressionNode Compression
        {
            get { return _compression; }
            set { SetChild(ref _compression, value, "Compression", ref _compressionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfFormatCompressionDatasetBaseNode"; }
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // All three format element names lead to the same singleton parse, with
            // CreateAstAdfFormatBaseNodeItem choosing the class from the element name.
            if (IsElement(child, "TextFormat", context) || IsElement(child, "DelimitedTextFormat", context) || IsElement(child, "AvroFormat", context))
            {
                Format = ParseSingleton<AstAdfFormatBaseNode>(child, "Format", context, CreateAstAdfFormatBaseNodeItem);
                return;
            }

            if (IsElement(child, "Compression", context))
            {
                // Compression has a single class, so this factory ignores the element name and
                // always builds an AstAdfFileCompressionNode parented to this dataset.
                Compression = ParseSingleton<AstAdfFileCompressionNode>(child, "Compression", context, elementName => new AstAdfFileCompressionNode(this));
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new format node parented to this dataset. Any name other than
        /// the three returns null.
        /// </summary>
        private AstAdfFormatBaseNode CreateAstAdfFormatBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TextFormat":
                    return new AstAdfTextFormatNode(this);
                case "DelimitedTextFormat":
                    return new AstAdfDelimitedTextFormatNode(this);
                case "AvroFormat":
                    return new AstAdfAvroFormatNode(this);
                default:
                    return null;
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitChild sits before the || so it runs even when hasChildren is already true. With
            // the operands swapped, short-circuiting would skip writing the child. The result is
            // true if the base or either child call reported output.
            hasChildren = EmitChild(builder, indentCount, Format) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, Compression) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Short-circuits to true as soon as either child is present, and asks the base only
            // when both are null.
            return Format != null || Compression != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base list and appends Format, then Compression, skipping whichever
            // is null. For example, with only Compression set, exactly one item follows the base
            // items.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Format != null)
            {
                list.Add(Format);
            }
            if (Compression != null)
            {
                list.Add(Compression);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target of any other type raises ArgumentException after the base copy has run.
            var result = targetItem as AstAdfFormatCompressionDatasetBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Each child goes through DuplicateChild with the shared duplicateMapping, and the
            // result is stored through the child setter.
            result.Format = DuplicateChild(Format, duplicateMapping);
            result.Compression = DuplicateChild(Compression, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The cast throws InvalidCastException for other types. Each slot then takes whatever
            // MergeChild returns for this node's child and the source's child.
            var node = (AstAdfFormatCompressionDatasetBaseNode)frameworkItem;
            Format = MergeChild(Format, node.Format, unboundReferences, mergeBoundXObjects);
            Compression = MergeChild(Compression, node.Compression, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each child call gets the requested property name with its own slot name and node,
            // after the base has handled its properties.
            EmitChildXml(propertyName, "Format", Format);
            EmitChildXml(propertyName, "Compression", Compression);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Ordinal, case-sensitive name match; unlisted names go to the base.
                case "Format":
                    return Format;
                case "Compression":
                    return Compression;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Every formatting flag is forwarded to AppendJsonChild, and the comma flag is shared
            // by reference across the base and both children.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Format", Format);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Compression", Compression);
        }

        public override bool StructureEquals(object value)
        {
            // False for null, another type, or a failed base comparison.
            var node = value as AstAdfFormatCompressionDatasetBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Children are compared through ChildStructureEquals, Format first; if Format reports
            // a mismatch, Compression is never compared.
            return ChildStructureEquals(Format, node.Format)
                && ChildStructureEquals(Compression, node.Compression);
        }
    }
}
