/*
 * Holds the settings of one fuzzy grouping column mapping: five scalar properties set through
 * attributes and a list of comparison flags read from a child element. Each scalar setter goes
 * through SetValue with its own counter, while the list has no setter and is created once in the
 * constructor, so parsing, duplication and merging all change its contents in place. The same six
 * values are emitted as Biml attributes and a child list, as per-property XML and as JSON, and are
 * copied, merged and compared together. Every override runs the base class first and then handles
 * this class's members.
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
    public partial class AstFuzzyGroupingColumnMappingNode : AstDataflowColumnMappingNode
    {
        /// <summary>
        /// Each scalar field has a companion counter that is passed by reference to SetValue; the
        /// list field has none because it is only changed in place.
        /// </summary>
        private FuzzyGroupingMatchType _matchType;
        private int _matchTypeSetCount;
        private string _minSimilarity;
        private int _minSimilaritySetCount;
        private List<ComparisonFlags> _comparisonFlags;
        /// <summary>
        /// Numerals starts at Neither, the same value used as its default in
        /// GetBimlAttributeFragment and GetJson, while MatchType starts at its enum default, which
        /// matches the default those methods pass for it.
        /// </summary>
        private FuzzyGroupingTransformNumeralOption _numerals = FuzzyGroupingTransformNumeralOption.Neither;
        private int _numeralsSetCount;
        private string _groupOutputAlias;
        private int _groupOutputAliasSetCount;
        private string _similarityOutputAlias;
        private int _similarityOutputAliasSetCount;

        public AstFuzzyGroupingColumnMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The list is created here and never replaced, so ComparisonFlags is not null after
            // construction and any caller holding it sees later changes.
            _comparisonFlags = new List<ComparisonFlags>();
        }

        [AstXNameBinding("MatchType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FuzzyGroupingMatchType MatchType
        {
            get { return _matchType; }
            set { SetValue(ref _matchType, value, "MatchType", ref _matchTypeSetCount); }
        }

        /// <summary>
        /// MinSimilarity is kept and parsed as a string, not a number, so equality compares text:
        /// 0.5 and 0.50 count as different.
        /// </summary>
        [AstXNameBinding("MinSimilarity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MinSimilarity
        {
            get { return _minSimilarity; }
            set { SetValue(ref _minSimilarity, value, "MinSimilarity", ref _minSimilaritySetCount); }
        }

        /// <summary>
        /// The binding names the item ComparisonFlag, while parsing and emission use
        /// ComparisonFlags as the wrapping element and ComparisonFlag for each entry.
        /// </summary>
        [AstXNameBinding("ComparisonFlag", PropertyRole.Definition, SchemaType.Child, false)]
        public List<ComparisonFlags> ComparisonFlags
        {
            get { return _comparisonFlags; }
        }

        [AstXNameBinding("Numerals", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FuzzyGroupingTransformNumeralOption Numerals
        {
            get { return _numerals; }
            set { SetValue(ref _numerals, value, "Numerals", ref _numeralsSetCount); }
        }

        [AstXNameBinding("GroupOutputAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string GroupOutputAlias
        {
            get { return _groupOutputAlias; }
            set { SetValue(ref _groupOutputAlias, value, "GroupOutputAlias", ref _groupOutputAliasSetCount); }
        }

        [AstXNameBinding("SimilarityOutputAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SimilarityOutputAlias
        {
            get { return _similarityOutputAlias; }
            set { SetValue(ref _similarityOutputAlias, value, "SimilarityOutputAlias", ref _similarityOutputAliasSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFuzzyGroupingColumnMappingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FuzzyGroupingColumnMapping";
        }

        /// <summary>
        /// Each known name is handled and returns at once; unknown names reach the base only after
        /// all five checks fail.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "MatchType")
            {
                // The lambda assigns through the property setter, so a parsed value goes through
                // SetValue and its counter just as a direct assignment would.
                ParseAttributeValue<FuzzyGroupingMatchType>(attribute, "MatchType", value => MatchType = value);
                return;
            }

            if (attribute.Name == "MinSimilarity")
            {
                ParseAttributeValue<string>(attribute, "MinSimilarity", value => MinSimilarity = value);
                return;
            }

            if (attribute.Name == "Numerals")
            {
                ParseAttributeValue<FuzzyGroupingTransformNumeralOption>(attribute, "Numerals", value => Numerals = value);
                return;
            }

            if (attribute.Name == "GroupOutputAlias")
            {
                ParseAttributeValue<string>(attribute, "GroupOutputAlias", value => GroupOutputAlias = value);
                return;
            }

            if (attribute.Name == "SimilarityOutputAlias")
            {
                ParseAttributeValue<string>(attribute, "SimilarityOutputAlias", value => SimilarityOutputAlias = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ComparisonFlags", context))
            {
                // Values are parsed into the list this node already owns rather than into a new
                // list.
                ParseValueList(child, ComparisonFlags);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each call passes the default to compare against: the enum default for MatchType,
            // Neither for Numerals, and null for the three strings.
            EmitAttribute(builder, "MatchType", MatchType, default(FuzzyGroupingMatchType));
            EmitAttribute(builder, "MinSimilarity", MinSimilarity, null);
            EmitAttribute(builder, "Numerals", Numerals, FuzzyGroupingTransformNumeralOption.Neither);
            EmitAttribute(builder, "GroupOutputAlias", GroupOutputAlias, null);
            EmitAttribute(builder, "SimilarityOutputAlias", SimilarityOutputAlias, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitValueList is placed first in the expression so it still runs when the base has
            // already written children; with the operands swapped, || would skip the flags once
            // hasChildren was true.
            hasChildren = EmitValueList(builder, indentCount, "ComparisonFlags", "ComparisonFlag", ComparisonFlags) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // The list count is checked first, so the base is asked only when there are no flags;
            // for example, zero flags and no base children gives false.
            return ComparisonFlags.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The base list is returned as is; none of this class's properties are added to it.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstFuzzyGroupingColumnMappingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base values are copied before the type check, so a wrong-typed target is already
            // partly filled when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFuzzyGroupingColumnMappingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.MatchType = MatchType;
            result.MinSimilarity = MinSimilarity;
            // Clear then AddRange leaves the target with exactly the source's flags in the same
            // order, in its own list; for example, a target holding two flags and a source holding
            // one ends with that one.
            result.ComparisonFlags.Clear();
            result.ComparisonFlags.AddRange(ComparisonFlags);
            result.Numerals = Numerals;
            result.GroupOutputAlias = GroupOutputAlias;
            result.SimilarityOutputAlias = SimilarityOutputAlias;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a node of another type fails with InvalidCastException, after
            // base.MergeFrom has already run.
            var node = (AstFuzzyGroupingColumnMappingNode)frameworkItem;
            MatchType = node.MatchType;
            MinSimilarity = node.MinSimilarity;
            // The list is cleared before it is refilled, so merging a node into itself leaves it
            // with no flags, since the source list is the same one that was just emptied.
            ComparisonFlags.Clear();
            ComparisonFlags.AddRange(node.ComparisonFlags);
            Numerals = node.Numerals;
            GroupOutputAlias = node.GroupOutputAlias;
            SimilarityOutputAlias = node.SimilarityOutputAlias;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Attributes are handled before the value list, so ComparisonFlags comes last here
            // although it is declared third.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "MatchType", MatchType);
            EmitAttributeXml(propertyName, "MinSimilarity", MinSimilarity);
            EmitAttributeXml(propertyName, "Numerals", Numerals);
            EmitAttributeXml(propertyName, "GroupOutputAlias", GroupOutputAlias);
            EmitAttributeXml(propertyName, "SimilarityOutputAlias", SimilarityOutputAlias);
            EmitValueListXml(propertyName, "ComparisonFlags", "ComparisonFlag", ComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "MatchType":
                    return MatchType;
                case "MinSimilarity":
                    return MinSimilarity;
                case "ComparisonFlags":
                    // Returns the live list, not a copy, so changes made by the caller alter this
                    // node directly.
                    return ComparisonFlags;
                case "Numerals":
                    return Numerals;
                case "GroupOutputAlias":
                    return GroupOutputAlias;
                case "SimilarityOutputAlias":
                    return SimilarityOutputAlias;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MatchType", MatchType, default(FuzzyGroupingMatchType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MinSimilarity", MinSimilarity, null);
            // Properties are written in declaration order, so ComparisonFlags sits between
            // MinSimilarity and Numerals here, unlike its position in EmitXmlForProperty;
            // includeEmptyCollections is passed so that method can decide whether an empty list is
            // written.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ComparisonFlags", ComparisonFlags);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Numerals", Numerals, FuzzyGroupingTransformNumeralOption.Neither);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "GroupOutputAlias", GroupOutputAlias, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SimilarityOutputAlias", SimilarityOutputAlias, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstFuzzyGroupingColumnMappingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Scalars are compared with object.Equals, which for strings is exact and case
            // sensitive; flags are compared with SequenceEqual, so order counts and a list holding
            // the same flags in a different order is not equal.
            return Equals(MatchType, node.MatchType)
                && Equals(MinSimilarity, node.MinSimilarity)
                && System.Linq.Enumerable.SequenceEqual(ComparisonFlags, node.ComparisonFlags)
                && Equals(Numerals, node.Numerals)
                && Equals(GroupOutputAlias, node.GroupOutputAlias)
                && Equals(SimilarityOutputAlias, node.SimilarityOutputAlias);
        }
    }
}
