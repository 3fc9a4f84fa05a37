/*
 * Represents a conditional split output path in the AST and adds one Expression string to the
 * inherited output path. The value is read from an Expression child element in ParseChild and
 * written back by GetBimlChildFragment and EmitXmlForProperty. MergeFrom and StructureEquals also
 * carry it, each after the base class step.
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
    /// A Conditional Split output: the rows for which its expression (the Expression child's text)
    /// is true and no earlier output's is.
    /// </summary>
    public partial class AstConditionalSplitOutputPathNode : AstDataflowOutputPathNode
    {
        private string _expression;
        /// <summary>
        /// Passed by reference to SetValue on every assignment; nothing else in this class touches
        /// it.
        /// </summary>
        private int _expressionSetCount;

        public AstConditionalSplitOutputPathNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Expression", PropertyRole.Definition, SchemaType.Child, false)]
        public string Expression
        {
            get { return _expression; }
            set { SetValue(ref _expression, value, "Expression", ref _expressionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstConditionalSplitOutputPathNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OutputPath";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Expression", context))
            {
                Expression = GetElementText(child);
                // The element is annotated with this node and the property name, which ties it to
                // the property it filled; returning here keeps base.ParseChild from seeing it.
                child.AddAnnotation(this);
                child.AddAnnotation("Expression");
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call sits to the left of || so it still runs when the base has already
            // returned true. Example: base false, Expression set gives true.
            hasChildren = EmitTextElement(builder, indentCount, "Expression", Expression) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Only null counts as absent; an empty string still counts as a child.
            return Expression != null || base.HasAnyBimlChildNodes();
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstConditionalSplitOutputPathNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // object.Equals treats two nulls as equal and compares strings by value.
            return Equals(Expression, node.Expression);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The cast throws InvalidCastException for any other type, after the base merge has
            // already run; a null source Expression clears this one.
            var node = (AstConditionalSplitOutputPathNode)frameworkItem;
            Expression = node.Expression;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitTextElementXml(propertyName, "Expression", Expression);
        }
    }
}
