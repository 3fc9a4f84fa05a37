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
    public partial class AstXmlSourceNode : AstSourceTransformationNode
    {
        private string _xmlDataSource;
        private int _xmlDataSourceSetCount;
        private string _xmlIntegerMapping;
        private int _xmlIntegerMappingSetCount;
        private string _xmlSchemaDataSet;
        private int _xmlSchemaDataSetSetCount;
        private string _xmlSchemaDefinition;
        private int _xmlSchemaDefinitionSetCount;

        public AstXmlSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("XmlDataSource", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string XmlDataSource
        {
            get { return _xmlDataSource; }
            set { SetValue(ref _xmlDataSource, value, "XmlDataSource", ref _xmlDataSourceSetCount); }
        }

        [AstXNameBinding("XmlIntegerMapping", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string XmlIntegerMapping
        {
            get { return _xmlIntegerMapping; }
            set { SetValue(ref _xmlIntegerMapping, value, "XmlIntegerMapping", ref _xmlIntegerMappingSetCount); }
        }

        [AstXNameBinding("XmlSchemaDataSet", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string XmlSchemaDataSet
        {
            get { return _xmlSchemaDataSet; }
            set { SetValue(ref _xmlSchemaDataSet, value, "XmlSchemaDataSet", ref _xmlSchemaDataSetSetCount); }
        }

        [AstXNameBinding("XmlSchemaDefinition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string XmlSchemaDefinition
        {
            get { return _xmlSchemaDefinition; }
            set { SetValue(ref _xmlSchemaDefinition, value, "XmlSchemaDefinition", ref _xmlSchemaDefinitionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstXmlSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "XmlSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "XmlDataSource")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    XmlDataSource = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("XmlDataSource");
                return;
            }

            if (attribute.Name == "XmlIntegerMapping")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    XmlIntegerMapping = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("XmlIntegerMapping");
                return;
            }

            if (attribute.Name == "XmlSchemaDataSet")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    XmlSchemaDataSet = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("XmlSchemaDataSet");
                return;
            }

            if (attribute.Name == "XmlSchemaDefinition")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    XmlSchemaDefinition = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("XmlSchemaDefinition");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "XmlDataSource", XmlDataSource, null);
            EmitAttribute(builder, "XmlIntegerMapping", XmlIntegerMapping, null);
            EmitAttribute(builder, "XmlSchemaDataSet", XmlSchemaDataSet, null);
            EmitAttribute(builder, "XmlSchemaDefinition", XmlSchemaDefinition, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstXmlSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(XmlDataSource, node.XmlDataSource)
                && Equals(XmlIntegerMapping, node.XmlIntegerMapping)
                && Equals(XmlSchemaDataSet, node.XmlSchemaDataSet)
                && Equals(XmlSchemaDefinition, node.XmlSchemaDefinition);
        }
    }
}
