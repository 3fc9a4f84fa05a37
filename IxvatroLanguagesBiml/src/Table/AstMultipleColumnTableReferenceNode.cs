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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstMultipleColumnTableReferenceNode : AstNode
    {
        private string _multipleColumnTableReferenceGroupName;
        private int _multipleColumnTableReferenceGroupNameSetCount;

        public AstMultipleColumnTableReferenceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("MultipleColumnTableReferenceGroupName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MultipleColumnTableReferenceGroupName
        {
            get { return _multipleColumnTableReferenceGroupName; }
            set { SetValue(ref _multipleColumnTableReferenceGroupName, value, "MultipleColumnTableReferenceGroupName", ref _multipleColumnTableReferenceGroupNameSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMultipleColumnTableReferenceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MultipleColumnTableReference";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "MultipleColumnTableReferenceGroupName")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    MultipleColumnTableReferenceGroupName = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MultipleColumnTableReferenceGroupName");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "MultipleColumnTableReferenceGroupName", MultipleColumnTableReferenceGroupName, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstMultipleColumnTableReferenceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(MultipleColumnTableReferenceGroupName, node.MultipleColumnTableReferenceGroupName);
        }
    }
}
