/*
 * Describes one column mapping of a fuzzy lookup in the Biml tree, adding to the base mapping two
 * boolean switches, a string similarity threshold and two ordered lists of comparison options. The
 * scalars go through setters with set counters. The two lists are created once, exposed by
 * reference without setters, and edited in place. Parsing fills the lists from wrapper elements,
 * and the Biml, XML and JSON emitters write them back with plural wrapper names and singular item
 * names. Copying, merging and comparison treat the lists as ordered sequences of values, not as
 * child nodes.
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
    public partial class AstFuzzyLookupColumnMappingNode : AstDataflowColumnMappingNode
    {
        /// <summary>
        /// default(bool), which is false, is both the initial value and the default passed to the
        /// Biml and JSON emitters.
        /// </summary>
        private bool _matchTypeExact;
        private int _matchTypeExactSetCount;
        /// <summary>
        /// Held as text with null as its default; this class checks no numeric range on it.
        /// </summary>
        private string _minSimilarity;
        private int _minSimilaritySetCount;
        /// <summary>
        /// Unlike the scalar fields, the two lists have no set counter, and all changes are made
        /// directly on these list instances.
        /// </summary>
        private List<ComparisonFlags> _comparisonFlags;
        private List<FuzzyLookupTransformExtendedComparisonOptions> _extendedComparisonFlags;
        private bool _passThrough;
        private int _passThroughSetCount;

        /// <summary>
        /// Only the two lists are allocated here; the scalars start at false and null.
        /// </summary>
        public AstFuzzyLookupColumnMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _comparisonFlags = new List<ComparisonFlags>();
            _extendedComparisonFlags = new List<FuzzyLookupTransformExtendedComparisonOptions>();
        }

        [AstXNameBinding("MatchTypeExact", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool MatchTypeExact
        {
            get { return _matchTypeExact; }
            set { SetValue(ref _matchTypeExact, value, "MatchTypeExact", ref _matchTypeExactSetCount); }
        }

        [AstXNameBinding("MinSimilarity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MinSimilarity
        {
            get { return _minSimilarity; }
            set { SetValue(ref _minSimilarity, value, "MinSimilarity", ref _minSimilaritySetCount); }
        }

        /// <summary>
        /// The binding names the singular item element ComparisonFlag, while parsing and emission
        /// use the plural wrapper ComparisonFlags around the items.
        /// </summary>
        [AstXNameBinding("ComparisonFlag", PropertyRole.Definition, SchemaType.Child, false)]
        public List<ComparisonFlags> ComparisonFlags
        {
            // Getter only, so callers can change the list's contents but cannot swap the list; the
            // copy and merge code rely on this by using Clear followed by AddRange.
            get { return _comparisonFlags; }
        }

        [AstXNameBinding("ExtendedComparisonFlag", PropertyRole.Definition, SchemaType.Child, false)]
        public List<FuzzyLookupTransformExtendedComparisonOptions> ExtendedComparisonFlags
        {
            get { return _extendedComparisonFlags; }
        }

        [AstXNameBinding("PassThrough", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool PassThrough
        {
            get { return _passThrough; }
            set { SetValue(ref _passThrough, value, "PassThrough", ref _passThroughSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFuzzyLookupColumnMappingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FuzzyLookupColumnMapping";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Boolean attributes are converted through ParseAttributeValue<bool> before assignment
            // and MinSimilarity stays text; unmatched names go to the base parser.
            if (attribute.Name == "MatchTypeExact")
            {
                ParseAttributeValue<bool>(attribute, "MatchTypeExact", value => MatchTypeExact = value);
                return;
            }

            if (attribute.Name == "MinSimilarity")
            {
                ParseAttributeValue<string>(attribute, "MinSimilarity", value => MinSimilarity = value);
                return;
            }

            if (attribute.Name == "PassThrough")
            {
                ParseAttributeValue<bool>(attribute, "PassThrough", value => PassThrough = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // ParseValueList reads each wrapper element's contents into the matching list; any
            // other child element falls through to the base.
            if (IsElement(child, "ComparisonFlags", context))
            {
                ParseValueList(child, ComparisonFlags);
                return;
            }

            if (IsElement(child, "ExtendedComparisonFlags", context))
            {
                ParseValueList(child, ExtendedComparisonFlags);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "MatchTypeExact", MatchTypeExact, default(bool));
            EmitAttribute(builder, "MinSimilarity", MinSimilarity, null);
            EmitAttribute(builder, "PassThrough", PassThrough, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each EmitValueList call sits to the left of || so that both lists are written even
            // when hasChildren is already true; swapping the operands would skip them.
            hasChildren = EmitValueList(builder, indentCount, "ComparisonFlags", "ComparisonFlag", ComparisonFlags) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "ExtendedComparisonFlags", "ExtendedComparisonFlag", ExtendedComparisonFlags) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Mirrors GetBimlChildFragment: either list being non-empty counts as having children,
            // so a mapping with a single ComparisonFlag is not treated as childless.
            return ComparisonFlags.Count > 0 || ExtendedComparisonFlags.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The lists hold plain values, not tree nodes, so nothing is added beyond the base
            // list.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // An empty shell that carries only the XML mapping names; its lists start empty and
            // DuplicateInto fills them.
            return new AstFuzzyLookupColumnMappingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so a target of the wrong type throws
            // ArgumentException after it has been partly written.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFuzzyLookupColumnMappingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.MatchTypeExact = MatchTypeExact;
            result.MinSimilarity = MinSimilarity;
            // Clear comes before AddRange so the target ends with exactly the source's items;
            // without it, copying a source holding [A, B] into a target holding [A] would give [A,
            // A, B].
            result.ComparisonFlags.Clear();
            result.ComparisonFlags.AddRange(ComparisonFlags);
            result.ExtendedComparisonFlags.Clear();
            result.ExtendedComparisonFlags.AddRange(ExtendedComparisonFlags);
            result.PassThrough = PassThrough;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so another type throws InvalidCastException. Scalars and lists are
            // taken whole from the source, so the merged lists equal the source lists and are not
            // a union.
            var node = (AstFuzzyLookupColumnMappingNode)frameworkItem;
            MatchTypeExact = node.MatchTypeExact;
            MinSimilarity = node.MinSimilarity;
            ComparisonFlags.Clear();
            ComparisonFlags.AddRange(node.ComparisonFlags);
            ExtendedComparisonFlags.Clear();
            ExtendedComparisonFlags.AddRange(node.ExtendedComparisonFlags);
            PassThrough = node.PassThrough;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The lists are emitted after the scalar attributes, each with its wrapper element
            // name and its item element name.
            EmitAttributeXml(propertyName, "MatchTypeExact", MatchTypeExact);
            EmitAttributeXml(propertyName, "MinSimilarity", MinSimilarity);
            EmitAttributeXml(propertyName, "PassThrough", PassThrough);
            EmitValueListXml(propertyName, "ComparisonFlags", "ComparisonFlag", ComparisonFlags);
            EmitValueListXml(propertyName, "ExtendedComparisonFlags", "ExtendedComparisonFlag", ExtendedComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Returns the live list instances for the two flag properties, so a caller who edits
            // the result edits this node.
            switch (propertyName)
            {
                case "MatchTypeExact":
                    return MatchTypeExact;
                case "MinSimilarity":
                    return MinSimilarity;
                case "ComparisonFlags":
                    return ComparisonFlags;
                case "ExtendedComparisonFlags":
                    return ExtendedComparisonFlags;
                case "PassThrough":
                    return PassThrough;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The lists go to the collection appender with the same flags as the base call, and
            // the scalars go to the value appender with their defaults.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MatchTypeExact", MatchTypeExact, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MinSimilarity", MinSimilarity, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ComparisonFlags", ComparisonFlags);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ExtendedComparisonFlags", ExtendedComparisonFlags);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PassThrough", PassThrough, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstFuzzyLookupColumnMappingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // SequenceEqual is order-sensitive, so flags [A, B] and [B, A] make two nodes unequal
            // even though the lists hold the same members.
            return Equals(MatchTypeExact, node.MatchTypeExact)
                && Equals(MinSimilarity, node.MinSimilarity)
                && System.Linq.Enumerable.SequenceEqual(ComparisonFlags, node.ComparisonFlags)
                && System.Linq.Enumerable.SequenceEqual(ExtendedComparisonFlags, node.ExtendedComparisonFlags)
                && Equals(PassThrough, node.PassThrough);
        }
    }
}
