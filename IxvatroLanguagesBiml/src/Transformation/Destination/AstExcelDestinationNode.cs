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
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstExcelDestinationNode : AstSingleInTransformationNode
    {
        private bool _useFastLoadIfAvailable;
        private int _useFastLoadIfAvailableSetCount;

        public AstExcelDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("UseFastLoadIfAvailable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseFastLoadIfAvailable
        {
            get { return _useFastLoadIfAvailable; }
            set { SetValue(ref _useFastLoadIfAvailable, value, "UseFastLoadIfAvailable", ref _useFastLoadIfAvailableSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstExcelDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ExcelDestination";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "UseFastLoadIfAvailable")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    UseFastLoadIfAvailable = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("UseFastLoadIfAvailable");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "UseFastLoadIfAvailable", UseFastLoadIfAvailable, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstExcelDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(UseFastLoadIfAvailable, node.UseFastLoadIfAvailable);
        }
    }
}
