/*
 * Models a named check constraint whose expression is stored as the element's own text rather than
 * as an attribute. ParseSelf reads that text in, and GetBimlText and HasAnyBimlChildNodes write it
 * back out as Biml. The remaining overrides copy, merge, serialise, look up and compare the single
 * Expression value, in most of them after the base class has handled its own members.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstCheckConstraintNode : AstNamedNode
    {
        /// <summary>
        /// Null until set. There is no other default, so null is also the value the JSON writer is
        /// given as the default.
        /// </summary>
        private string _expression;
        private int _expressionSetCount;

        public AstCheckConstraintNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The "__self" name with SchemaType.Self binds this property to the element's text content
        /// rather than to a named attribute or child.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Expression
        {
            get { return _expression; }
            set { SetValue(ref _expression, value, "Expression", ref _expressionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCheckConstraintNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "CheckConstraint";
        }

        /// <summary>
        /// The text is stored before anything else. The element then gets two annotations, this
        /// node and the string "Expression", and base parsing runs last.
        /// </summary>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            Expression = GetElementText(selfElement);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Expression");
            base.ParseSelf(selfElement, context);
        }

        /// <summary>
        /// Supplies Expression as the element text when Biml is emitted.
        /// </summary>
        protected override string GetBimlText()
        {
            return Expression;
        }

        /// <summary>
        /// Any non-null Expression, even an empty string, makes this return true without consulting
        /// the base class.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Expression != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Copies only the XmlMapping names; Expression stays null until DuplicateInto runs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstCheckConstraintNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The base copy runs before the type check, so a wrong-typed target is already partly
        /// filled when the ArgumentException is thrown.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCheckConstraintNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Expression = Expression;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for another node type; Expression is
        /// overwritten even when the source's value is null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstCheckConstraintNode)frameworkItem;
            Expression = node.Expression;
        }

        /// <summary>
        /// Uses the text emitter instead of the attribute emitter, matching the Self binding of
        /// Expression.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitTextXml(propertyName, "Expression", Expression);
        }

        /// <summary>
        /// Any name other than "Expression" is answered by the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Expression":
                    return Expression;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Null is passed as the default, matching the field's initial value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Expression", Expression, null);
        }

        /// <summary>
        /// Uses string equality, so a difference in case or whitespace makes two constraints
        /// unequal; two null expressions count as equal.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstCheckConstraintNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Expression, node.Expression);
        }
    }
}
