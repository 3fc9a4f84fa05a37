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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstDirectResourceNode : AstTaskResourceNode
    {
        private string _body;
        private int _bodySetCount;

        public AstDirectResourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Body", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Body
        {
            get { return _body; }
            set { SetValue(ref _body, value, "Body", ref _bodySetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDirectResourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "DirectResource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Body")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Body = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Body");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Body", Body, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDirectResourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Body, node.Body);
        }
    }
}
