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
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfDataflowDatasetSourceNode : AstNamedNode
    {
        private bool _allowSchemaDrift;
        private int _allowSchemaDriftSetCount;
        private string _partitionOption;
        private int _partitionOptionSetCount;
        private bool _validateSchema;
        private int _validateSchemaSetCount;

        public AstAdfDataflowDatasetSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("AllowSchemaDrift", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AllowSchemaDrift
        {
            get { return _allowSchemaDrift; }
            set { SetValue(ref _allowSchemaDrift, value, "AllowSchemaDrift", ref _allowSchemaDriftSetCount); }
        }

        [AstXNameBinding("PartitionOption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PartitionOption
        {
            get { return _partitionOption; }
            set { SetValue(ref _partitionOption, value, "PartitionOption", ref _partitionOptionSetCount); }
        }

        [AstXNameBinding("ValidateSchema", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ValidateSchema
        {
            get { return _validateSchema; }
            set { SetValue(ref _validateSchema, value, "ValidateSchema", ref _validateSchemaSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataflowDatasetSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "AdfDataflowDatasetSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "AllowSchemaDrift")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    AllowSchemaDrift = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("AllowSchemaDrift");
                return;
            }

            if (attribute.Name == "PartitionOption")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    PartitionOption = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("PartitionOption");
                return;
            }

            if (attribute.Name == "ValidateSchema")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    ValidateSchema = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ValidateSchema");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "AllowSchemaDrift", AllowSchemaDrift, default(bool));
            EmitAttribute(builder, "PartitionOption", PartitionOption, null);
            EmitAttribute(builder, "ValidateSchema", ValidateSchema, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataflowDatasetSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(AllowSchemaDrift, node.AllowSchemaDrift)
                && Equals(PartitionOption, node.PartitionOption)
                && Equals(ValidateSchema, node.ValidateSchema);
        }
    }
}
