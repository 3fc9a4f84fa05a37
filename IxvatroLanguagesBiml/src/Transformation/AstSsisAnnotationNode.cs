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
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstSsisAnnotationNode : AstNode
    {
        private string _height;
        private int _heightSetCount;
        private string _text;
        private int _textSetCount;
        private string _width;
        private int _widthSetCount;
        private string _x;
        private int _xSetCount;
        private string _y;
        private int _ySetCount;
        private string _fontFamily = "Tahoma";
        private int _fontFamilySetCount;
        private double _fontSize = 11;
        private int _fontSizeSetCount;
        private FontStyle _fontStyle = FontStyle.Regular;
        private int _fontStyleSetCount;

        public AstSsisAnnotationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Height", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Height
        {
            get { return _height; }
            set { SetValue(ref _height, value, "Height", ref _heightSetCount); }
        }

        [AstXNameBinding("Text", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Text
        {
            get { return _text; }
            set { SetValue(ref _text, value, "Text", ref _textSetCount); }
        }

        [AstXNameBinding("Width", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Width
        {
            get { return _width; }
            set { SetValue(ref _width, value, "Width", ref _widthSetCount); }
        }

        [AstXNameBinding("X", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string X
        {
            get { return _x; }
            set { SetValue(ref _x, value, "X", ref _xSetCount); }
        }

        [AstXNameBinding("Y", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Y
        {
            get { return _y; }
            set { SetValue(ref _y, value, "Y", ref _ySetCount); }
        }

        [AstXNameBinding("FontFamily", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FontFamily
        {
            get { return _fontFamily; }
            set { SetValue(ref _fontFamily, value, "FontFamily", ref _fontFamilySetCount); }
        }

        public static string FontFamilyDefaultValue
        {
            get { return "Tahoma"; }
        }

        [AstXNameBinding("FontSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public double FontSize
        {
            get { return _fontSize; }
            set { SetValue(ref _fontSize, value, "FontSize", ref _fontSizeSetCount); }
        }

        public static double FontSizeDefaultValue
        {
            get { return 11; }
        }

        [AstXNameBinding("FontStyle", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FontStyle FontStyle
        {
            get { return _fontStyle; }
            set { SetValue(ref _fontStyle, value, "FontStyle", ref _fontStyleSetCount); }
        }

        public static FontStyle FontStyleDefaultValue
        {
            get { return FontStyle.Regular; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSsisAnnotationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "SsisAnnotation";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Height")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Height = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Height");
                return;
            }

            if (attribute.Name == "Text")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Text = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Text");
                return;
            }

            if (attribute.Name == "Width")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Width = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Width");
                return;
            }

            if (attribute.Name == "X")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    X = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("X");
                return;
            }

            if (attribute.Name == "Y")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Y = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Y");
                return;
            }

            if (attribute.Name == "FontFamily")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    FontFamily = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FontFamily");
                return;
            }

            if (attribute.Name == "FontSize")
            {
                double value;
                if (TryParseValue(attribute, out value))
                {
                    FontSize = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FontSize");
                return;
            }

            if (attribute.Name == "FontStyle")
            {
                FontStyle value;
                if (TryParseValue(attribute, out value))
                {
                    FontStyle = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FontStyle");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Height", Height, null);
            EmitAttribute(builder, "Text", Text, null);
            EmitAttribute(builder, "Width", Width, null);
            EmitAttribute(builder, "X", X, null);
            EmitAttribute(builder, "Y", Y, null);
            EmitAttribute(builder, "FontFamily", FontFamily, "Tahoma");
            EmitAttribute(builder, "FontSize", FontSize, 11);
            EmitAttribute(builder, "FontStyle", FontStyle, FontStyle.Regular);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Height", Height, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Text", Text, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Width", Width, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "X", X, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Y", Y, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FontFamily", FontFamily, "Tahoma");
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FontSize", FontSize, 11);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FontStyle", FontStyle, FontStyle.Regular);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstSsisAnnotationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Height, node.Height)
                && Equals(Text, node.Text)
                && Equals(Width, node.Width)
                && Equals(X, node.X)
                && Equals(Y, node.Y)
                && Equals(FontFamily, node.FontFamily)
                && Equals(FontSize, node.FontSize)
                && Equals(FontStyle, node.FontStyle);
        }
    }
}
