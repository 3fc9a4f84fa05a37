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
    public partial class AstForEachNodeListLoopNode : AstContainerTaskBaseNode
    {
        private string _enumerationType;
        private int _enumerationTypeSetCount;
        private string _innerElementType;
        private int _innerElementTypeSetCount;
        private string _innerXPathSource;
        private int _innerXPathSourceSetCount;
        private string _outerXPathSource;
        private int _outerXPathSourceSetCount;
        private string _source;
        private int _sourceSetCount;

        public AstForEachNodeListLoopNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("EnumerationType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string EnumerationType
        {
            get { return _enumerationType; }
            set { SetValue(ref _enumerationType, value, "EnumerationType", ref _enumerationTypeSetCount); }
        }

        [AstXNameBinding("InnerElementType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string InnerElementType
        {
            get { return _innerElementType; }
            set { SetValue(ref _innerElementType, value, "InnerElementType", ref _innerElementTypeSetCount); }
        }

        [AstXNameBinding("InnerXPathSource", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string InnerXPathSource
        {
            get { return _innerXPathSource; }
            set { SetValue(ref _innerXPathSource, value, "InnerXPathSource", ref _innerXPathSourceSetCount); }
        }

        [AstXNameBinding("OuterXPathSource", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string OuterXPathSource
        {
            get { return _outerXPathSource; }
            set { SetValue(ref _outerXPathSource, value, "OuterXPathSource", ref _outerXPathSourceSetCount); }
        }

        [AstXNameBinding("Source", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Source
        {
            get { return _source; }
            set { SetValue(ref _source, value, "Source", ref _sourceSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForEachNodeListLoopNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ForEachNodeListLoop";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "EnumerationType")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    EnumerationType = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EnumerationType");
                return;
            }

            if (attribute.Name == "InnerElementType")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    InnerElementType = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("InnerElementType");
                return;
            }

            if (attribute.Name == "InnerXPathSource")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    InnerXPathSource = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("InnerXPathSource");
                return;
            }

            if (attribute.Name == "OuterXPathSource")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    OuterXPathSource = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("OuterXPathSource");
                return;
            }

            if (attribute.Name == "Source")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Source = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Source");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "EnumerationType", EnumerationType, null);
            EmitAttribute(builder, "InnerElementType", InnerElementType, null);
            EmitAttribute(builder, "InnerXPathSource", InnerXPathSource, null);
            EmitAttribute(builder, "OuterXPathSource", OuterXPathSource, null);
            EmitAttribute(builder, "Source", Source, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstForEachNodeListLoopNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(EnumerationType, node.EnumerationType)
                && Equals(InnerElementType, node.InnerElementType)
                && Equals(InnerXPathSource, node.InnerXPathSource)
                && Equals(OuterXPathSource, node.OuterXPathSource)
                && Equals(Source, node.Source);
        }
    }
}
