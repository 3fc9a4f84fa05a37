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
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Fact
{
    public partial class AstCubeDimensionRegularBindingNode : AstNode
    {
        private string _granularityAttribute;
        private int _granularityAttributeSetCount;

        public AstCubeDimensionRegularBindingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("GranularityAttribute", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string GranularityAttribute
        {
            get { return _granularityAttribute; }
            set { SetValue(ref _granularityAttribute, value, "GranularityAttribute", ref _granularityAttributeSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeDimensionRegularBindingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "CubeDimensionRegularBinding";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "GranularityAttribute")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    GranularityAttribute = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("GranularityAttribute");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "GranularityAttribute", GranularityAttribute, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCubeDimensionRegularBindingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(GranularityAttribute, node.GranularityAttribute);
        }
    }
}
