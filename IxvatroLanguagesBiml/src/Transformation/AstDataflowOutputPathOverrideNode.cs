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
    public partial class AstDataflowOutputPathOverrideNode : AstNode
    {
        private string _pathAnnotation;
        private int _pathAnnotationSetCount;

        public AstDataflowOutputPathOverrideNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("PathAnnotation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PathAnnotation
        {
            get { return _pathAnnotation; }
            set { SetValue(ref _pathAnnotation, value, "PathAnnotation", ref _pathAnnotationSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowOutputPathOverrideNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "DataflowOutputPathOverride";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "PathAnnotation")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    PathAnnotation = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("PathAnnotation");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "PathAnnotation", PathAnnotation, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDataflowOutputPathOverrideNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(PathAnnotation, node.PathAnnotation);
        }
    }
}
