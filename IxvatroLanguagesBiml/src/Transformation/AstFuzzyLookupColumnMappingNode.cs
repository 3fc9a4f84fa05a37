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
    public partial class AstFuzzyLookupColumnMappingNode : AstNode
    {
        private bool _isUsed;
        private int _isUsedSetCount;
        private bool _matchTypeExact;
        private int _matchTypeExactSetCount;
        private string _minSimilarity;
        private int _minSimilaritySetCount;

        public AstFuzzyLookupColumnMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("IsUsed", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsUsed
        {
            get { return _isUsed; }
            set { SetValue(ref _isUsed, value, "IsUsed", ref _isUsedSetCount); }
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
            if (attribute.Name == "IsUsed")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    IsUsed = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsUsed");
                return;
            }

            if (attribute.Name == "MatchTypeExact")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    MatchTypeExact = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MatchTypeExact");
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
            EmitAttribute(builder, "IsUsed", IsUsed, default(bool));
            EmitAttribute(builder, "MatchTypeExact", MatchTypeExact, default(bool));
            EmitAttribute(builder, "MinSimilarity", MinSimilarity, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstFuzzyLookupColumnMappingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(IsUsed, node.IsUsed)
                && Equals(MatchTypeExact, node.MatchTypeExact)
                && Equals(MinSimilarity, node.MinSimilarity);
        }
    }
}
