/*
 * Holds eight settings of an SSIS annotation element and moves them between Biml markup, JSON,
 * duplicates and merges. Five of them (Height, Text, Width, X, Y) are strings that start null, and
 * the three font settings start at Tahoma, 11 and Regular. All writes to the private fields go
 * through the property setters, which call SetValue with the property name and that property's own
 * counter. Parsing, duplicating and merging therefore take the same write path as ordinary
 * assignment. The emit, duplicate, merge and JSON overrides call their base version first and then
 * visit the eight properties in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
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
        /// <summary>
        /// Height, Width, X and Y are kept as text, not numbers, so no parsing or range check
        /// applies to them here. Like Text, they start null.
        /// </summary>
        private string _height;
        /// <summary>
        /// Each field has its own counter, which is only ever passed by ref into SetValue and is
        /// never read elsewhere in this class.
        /// </summary>
        private int _heightSetCount;
        private string _text;
        private int _textSetCount;
        private string _width;
        private int _widthSetCount;
        private string _x;
        private int _xSetCount;
        private string _y;
        private int _ySetCount;
        /// <summary>
        /// The three font defaults appear in four places each: the field initializer, the matching
        /// DefaultValue property, GetBimlAttributeFragment and GetJson. Changing a default means
        /// changing all four.
        /// </summary>
        private string _fontFamily = "Tahoma";
        private int _fontFamilySetCount;
        /// <summary>
        /// A double, so a markup value such as 10.5 survives parsing and copying without rounding.
        /// </summary>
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
            // Going through SetValue rather than assigning the field means ParseAttribute,
            // DuplicateInto and MergeFrom all update this value by the same route.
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

        /// <summary>
        /// Static and independent of any instance; it returns the literal again rather than reading
        /// _fontFamily, so it keeps reporting Tahoma after an instance's value is changed.
        /// </summary>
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

        /// <summary>
        /// The element local name used in markup, which differs from the class name that
        /// FriendlyTypeNameStatic returns.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "SsisAnnotation";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Checks one attribute name at a time, handles the first match and returns. The
            // comparison is XName against a bare string, so an attribute in an XML namespace does
            // not match any of these names.
            if (attribute.Name == "Height")
            {
                ParseAttributeValue<string>(attribute, "Height", value => Height = value);
                return;
            }

            if (attribute.Name == "Text")
            {
                ParseAttributeValue<string>(attribute, "Text", value => Text = value);
                return;
            }

            if (attribute.Name == "Width")
            {
                ParseAttributeValue<string>(attribute, "Width", value => Width = value);
                return;
            }

            if (attribute.Name == "X")
            {
                ParseAttributeValue<string>(attribute, "X", value => X = value);
                return;
            }

            if (attribute.Name == "Y")
            {
                ParseAttributeValue<string>(attribute, "Y", value => Y = value);
                return;
            }

            if (attribute.Name == "FontFamily")
            {
                ParseAttributeValue<string>(attribute, "FontFamily", value => FontFamily = value);
                return;
            }

            // Only FontSize and FontStyle are converted to a non-string type, double and the
            // FontStyle enum; the other six are parsed as string.
            if (attribute.Name == "FontSize")
            {
                ParseAttributeValue<double>(attribute, "FontSize", value => FontSize = value);
                return;
            }

            if (attribute.Name == "FontStyle")
            {
                ParseAttributeValue<FontStyle>(attribute, "FontStyle", value => FontStyle = value);
                return;
            }

            // Any name not listed above goes to the base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first. Each property is passed with the value its field
            // starts with: null for the five strings, then Tahoma, 11 and Regular.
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
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of this type under the given parent, copying only the XML
            // mapping's property and element names. The eight settings are left for DuplicateInto
            // to copy.
            return new AstSsisAnnotationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so when the target is not an
            // AstSsisAnnotationNode the base has already written to it before ArgumentException is
            // thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstSsisAnnotationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Each value goes through the target's setter, so the target's own counters and
            // SetValue calls apply.
            result.Height = Height;
            result.Text = Text;
            result.Width = Width;
            result.X = X;
            result.Y = Y;
            result.FontFamily = FontFamily;
            result.FontSize = FontSize;
            result.FontStyle = FontStyle;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstSsisAnnotationNode)frameworkItem;
            // Every property is overwritten, including nulls. If the other node's Text is null,
            // this node's Text becomes null.
            Height = node.Height;
            Text = node.Text;
            Width = node.Width;
            X = node.X;
            Y = node.Y;
            FontFamily = node.FontFamily;
            FontSize = node.FontSize;
            FontStyle = node.FontStyle;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The requested propertyName is handed to every EmitAttributeXml call together with
            // each candidate's name, always in this order.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Height", Height);
            EmitAttributeXml(propertyName, "Text", Text);
            EmitAttributeXml(propertyName, "Width", Width);
            EmitAttributeXml(propertyName, "X", X);
            EmitAttributeXml(propertyName, "Y", Y);
            EmitAttributeXml(propertyName, "FontFamily", FontFamily);
            EmitAttributeXml(propertyName, "FontSize", FontSize);
            EmitAttributeXml(propertyName, "FontStyle", FontStyle);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matches property names exactly. FontSize and FontStyle come back boxed as object,
            // and any other name is answered by the base.
            switch (propertyName)
            {
                case "Height":
                    return Height;
                case "Text":
                    return Text;
                case "Width":
                    return Width;
                case "X":
                    return X;
                case "Y":
                    return Y;
                case "FontFamily":
                    return FontFamily;
                case "FontSize":
                    return FontSize;
                case "FontStyle":
                    return FontStyle;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The same includeLeadingComma flag is passed by ref through the base call and each
            // append, so its state carries from one to the next. The last argument of each append
            // matches the field's starting value.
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
            // as also accepts subclasses of this type. The base comparison must succeed as well
            // before any of the eight values are compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Stops at the first value that differs. For example, two nodes that agree on the
            // first seven values but have FontSize 11 and 12 return false at the FontSize check.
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
