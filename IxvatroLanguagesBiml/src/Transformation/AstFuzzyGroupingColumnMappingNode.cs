using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.AstExtensions;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstFuzzyGroupingColumnMappingNode : AstNode
    {
        private FuzzyGroupingMatchType _matchType;
        private int _matchTypeSetCount;
        private string _minSimilarity;
        private int _minSimilaritySetCount;

        public AstFuzzyGroupingColumnMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("MatchType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FuzzyGroupingMatchType MatchType
        {
            get { return _matchType; }
            set { SetValue(ref _matchType, value, "MatchType", ref _matchTypeSetCount); }
        }

        [AstXNameBinding("MinSimilarity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MinSimilarity
        {
            get { return _minSimilarity; }
            set { SetValue(ref _minSimilarity, value, "MinSimilarity", ref _minSimilaritySetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFuzzyGroupingColumnMappingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FuzzyGroupingColumnMapping";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "MatchType")
            {
                FuzzyGroupingMatchType value;
                if (TryParseValue(attribute, out value))
                {
                    MatchType = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MatchType");
                return;
            }

            if (attribute.Name == "MinSimilarity")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    MinSimilarity = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MinSimilarity");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "MatchType", MatchType, default(FuzzyGroupingMatchType));
            EmitAttribute(builder, "MinSimilarity", MinSimilarity, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstFuzzyGroupingColumnMappingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(MatchType, node.MatchType)
                && Equals(MinSimilarity, node.MinSimilarity);
        }
    }
}
