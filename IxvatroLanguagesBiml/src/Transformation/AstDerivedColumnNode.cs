/*
 * Models one derived column as a Biml Column element: the element text is the expression, and the
 * attributes describe the type of the value it yields. The expression is handled separately from
 * the other settings. ParseSelf reads it from the element text, and GetBimlText and EmitTextXml
 * write it back as text. DataType, Length, Precision, Scale, CodePage and ReplaceExisting are
 * parsed and written as attributes. Merging and structural comparison cover all seven values.
 */
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;

namespace Ixvatro.Languages.Biml.Transformation
{
    /// <summary>
    /// One column of a Derived Column component: its expression (the element's text) and the type
    /// of the column it yields.
    /// </summary>
    public partial class AstDerivedColumnNode : AstNamedNode
    {
        /// <summary>
        /// Unlike the fields below, this has no attribute binding. It is filled from the element
        /// text in ParseSelf, or through MergeFrom or direct assignment.
        /// </summary>
        private string _expression;
        private int _expressionSetCount;
        /// <summary>
        /// Starts at Int32, matching the default passed to EmitAttribute. The four int fields start
        /// at 0 and ReplaceExisting at false, which also match their emitted defaults.
        /// </summary>
        private System.Data.DbType _dataType = System.Data.DbType.Int32;
        private int _dataTypeSetCount;
        private int _length;
        private int _lengthSetCount;
        private int _precision;
        private int _precisionSetCount;
        private int _scale;
        private int _scaleSetCount;
        private int _codePage;
        private int _codePageSetCount;
        private bool _replaceExisting;
        private int _replaceExistingSetCount;

        public AstDerivedColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public string Expression
        {
            get { return _expression; }
            set { SetValue(ref _expression, value, "Expression", ref _expressionSetCount); }
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public System.Data.DbType DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Length", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, "Length", ref _lengthSetCount); }
        }

        [AstXNameBinding("Precision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Precision
        {
            get { return _precision; }
            set { SetValue(ref _precision, value, "Precision", ref _precisionSetCount); }
        }

        [AstXNameBinding("Scale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Scale
        {
            get { return _scale; }
            set { SetValue(ref _scale, value, "Scale", ref _scaleSetCount); }
        }

        [AstXNameBinding("CodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CodePage
        {
            get { return _codePage; }
            set { SetValue(ref _codePage, value, "CodePage", ref _codePageSetCount); }
        }

        [AstXNameBinding("ReplaceExisting", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ReplaceExisting
        {
            get { return _replaceExisting; }
            set { SetValue(ref _replaceExisting, value, "ReplaceExisting", ref _replaceExistingSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDerivedColumnNode"; }
        }

        /// <summary>
        /// The element is named Column, not after the class.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        /// <summary>
        /// Each known attribute name is parsed into its property's type and the method returns.
        /// Expression is not handled here because it is element text, not an attribute. Any other
        /// name goes to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<System.Data.DbType>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Length")
            {
                ParseAttributeValue<int>(attribute, "Length", value => Length = value);
                return;
            }

            if (attribute.Name == "Precision")
            {
                ParseAttributeValue<int>(attribute, "Precision", value => Precision = value);
                return;
            }

            if (attribute.Name == "Scale")
            {
                ParseAttributeValue<int>(attribute, "Scale", value => Scale = value);
                return;
            }

            if (attribute.Name == "CodePage")
            {
                ParseAttributeValue<int>(attribute, "CodePage", value => CodePage = value);
                return;
            }

            if (attribute.Name == "ReplaceExisting")
            {
                ParseAttributeValue<bool>(attribute, "ReplaceExisting", value => ReplaceExisting = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Reads the text before base.ParseSelf runs. It then annotates the element with this node
        /// and with the string Expression, linking the element text back to the property that holds
        /// it.
        /// </summary>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            Expression = GetElementText(selfElement);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Expression");
            base.ParseSelf(selfElement, context);
        }

        protected override string GetBimlText()
        {
            return Expression;
        }

        /// <summary>
        /// True whenever Expression is non-null, even when it is an empty string. So a node whose
        /// expression is "" counts as having content, while one with null falls back to the base
        /// answer.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Expression != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Expression is not written here; it is output as element text through GetBimlText.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "DataType", DataType, System.Data.DbType.Int32);
            EmitAttribute(builder, "Length", Length, default(int));
            EmitAttribute(builder, "Precision", Precision, default(int));
            EmitAttribute(builder, "Scale", Scale, default(int));
            EmitAttribute(builder, "CodePage", CodePage, default(int));
            EmitAttribute(builder, "ReplaceExisting", ReplaceExisting, default(bool));
        }

        /// <summary>
        /// Null, another type, or a failed base comparison gives false. Otherwise all seven values
        /// must match, so two columns that differ only in Length, such as 50 and 100, are unequal.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstDerivedColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Expression, node.Expression)
                && Equals(DataType, node.DataType)
                && Equals(Length, node.Length)
                && Equals(Precision, node.Precision)
                && Equals(Scale, node.Scale)
                && Equals(CodePage, node.CodePage)
                && Equals(ReplaceExisting, node.ReplaceExisting);
        }

        /// <summary>
        /// Overwrites all seven values from the other node, including a null Expression. The plain
        /// cast throws InvalidCastException for an item of another type, after the base merge has
        /// run.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstDerivedColumnNode)frameworkItem;
            Expression = node.Expression;
            DataType = node.DataType;
            Length = node.Length;
            Precision = node.Precision;
            Scale = node.Scale;
            CodePage = node.CodePage;
            ReplaceExisting = node.ReplaceExisting;
        }

        /// <summary>
        /// Emits the attributes first, then the expression through EmitTextXml, the text
        /// counterpart of the attribute calls.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Length", Length);
            EmitAttributeXml(propertyName, "Precision", Precision);
            EmitAttributeXml(propertyName, "Scale", Scale);
            EmitAttributeXml(propertyName, "CodePage", CodePage);
            EmitAttributeXml(propertyName, "ReplaceExisting", ReplaceExisting);
            EmitTextXml(propertyName, "Expression", Expression);
        }
    }
}
