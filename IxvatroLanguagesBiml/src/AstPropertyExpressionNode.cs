/*
 * Models a Biml "Expression" element that pairs an expression text with the property it targets:
 * ExternalProperty and Property come from attributes, and the element's own text becomes
 * Expression. Parsing fills these values through ParseAttribute and ParseSelf. Writing back out to
 * Biml text, XML and JSON reads the same three values, with Property written only by its Name.
 * Duplication and merging build a new AstPropertyExpressionProperty owned by the receiving node
 * instead of reusing the source's instance. StructureEquals compares the three values and compares
 * Property by name.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml
{
    public partial class AstPropertyExpressionNode : AstNamedNode
    {
        /// <summary>
        /// Each backing field is paired with a counter, and both are passed by reference to
        /// SetValue in the matching property setter.
        /// </summary>
        private string _externalProperty;
        private int _externalPropertySetCount;
        private AstPropertyExpressionProperty _property;
        private int _propertySetCount;
        private string _expression;
        private int _expressionSetCount;

        public AstPropertyExpressionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ExternalProperty", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ExternalProperty
        {
            get { return _externalProperty; }
            set { SetValue(ref _externalProperty, value, "ExternalProperty", ref _externalPropertySetCount); }
        }

        [AstXNameBinding("Property", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AstPropertyExpressionProperty Property
        {
            get { return _property; }
            set { SetValue(ref _property, value, "Property", ref _propertySetCount); }
        }

        /// <summary>
        /// The "__self" name with SchemaType.Self binds Expression to the element's own text rather
        /// than to an attribute, matching ParseSelf, GetBimlText and EmitTextXml.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Expression
        {
            get { return _expression; }
            set { SetValue(ref _expression, value, "Expression", ref _expressionSetCount); }
        }

        /// <summary>
        /// Declared with new to hide the base class's static member of the same name; it returns a
        /// fixed string.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPropertyExpressionNode"; }
        }

        /// <summary>
        /// The XML local name is "Expression", not the class name, so parsing and emitting use that
        /// element name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "Expression";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute returns after it is handled, so the base class only sees
            // attributes this class does not know.
            if (attribute.Name == "ExternalProperty")
            {
                ParseAttributeValue<string>(attribute, "ExternalProperty", value => ExternalProperty = value);
                return;
            }

            if (attribute.Name == "Property")
            {
                // The raw attribute text is wrapped in a property object whose parent is this
                // node; only its Name is written back, so a parse-then-emit round trip keeps the
                // name text.
                ParseAttributeValue<string>(attribute, "Property", value => Property = new AstPropertyExpressionProperty(this, value));
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // The text is read first, then this node and the property name "Expression" are
            // attached to the XElement as annotations before the base parsing runs.
            Expression = GetElementText(selfElement);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Expression");
            base.ParseSelf(selfElement, context);
        }

        protected override string GetBimlText()
        {
            return Expression;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Reports content whenever Expression is non-null, even with no child nodes; otherwise
            // the answer comes from the base class.
            return Expression != null || base.HasAnyBimlChildNodes();
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ExternalProperty", ExternalProperty, null);
            // Property is written by Name; when Property is unset, the null-conditional operator
            // passes null to EmitAttribute.
            EmitAttribute(builder, "Property", Property?.Name, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names are copied here; the three values are copied by
            // DuplicateInto.
            return new AstPropertyExpressionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type is already
            // partly filled when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstPropertyExpressionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ExternalProperty = ExternalProperty;
            // A new property object parented to the copy keeps the two nodes from sharing one
            // instance; a null Property stays null.
            result.Property = Property == null ? null : new AstPropertyExpressionProperty(result, Property.Name);
            result.Expression = Expression;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast is used, so a node of another type makes this throw
            // InvalidCastException, and the base merge has already run by then.
            var node = (AstPropertyExpressionNode)frameworkItem;
            ExternalProperty = node.ExternalProperty;
            // The merged property is re-created with this node as its parent, and only the name is
            // carried over.
            Property = node.Property == null ? null : new AstPropertyExpressionProperty(this, node.Property.Name);
            Expression = node.Expression;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ExternalProperty", ExternalProperty);
            EmitAttributeXml(propertyName, "Property", Property?.Name);
            // Expression goes out as element text rather than as an attribute, mirroring its
            // "__self" binding.
            EmitTextXml(propertyName, "Expression", Expression);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The case strings match the names used in binding, emitting and JSON; any other name
            // is resolved by the base class.
            switch (propertyName)
            {
                case "ExternalProperty":
                    return ExternalProperty;
                case "Property":
                    return Property;
                case "Expression":
                    return Expression;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The three values are appended after the base fields in a fixed order, and each call
            // threads includeLeadingComma so commas stay correct between entries.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ExternalProperty", ExternalProperty, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Property", Property?.Name, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Expression", Expression, null);
        }

        public override bool StructureEquals(object value)
        {
            // A null value or one of another type returns false before the base comparison runs.
            var node = value as AstPropertyExpressionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Property is compared by Name, so two nodes whose Property objects are different
            // instances but both named "Value" still compare equal.
            return Equals(ExternalProperty, node.ExternalProperty)
                && Equals(Property?.Name, node.Property?.Name)
                && Equals(Expression, node.Expression);
        }
    }
}
