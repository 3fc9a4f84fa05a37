/*
 * Describes one sort key for a window in a data flow: an expression, a direction and whether nulls
 * come first, layered on the component-column base. The three values come in through
 * ParseAttribute and are handled by the same overrides as the other data-flow nodes. They are
 * written back to Biml, XML and JSON, copied by DuplicateInto, overwritten by MergeFrom, read by
 * name and compared in StructureEquals. Every override calls the base before handling its own
 * values, and all of them use the order Expression, Direction, IsNullsFirst.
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

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfDataflowWindowSortColumnNode : AstAdfDataflowComponentColumnBaseNode
    {
        /// <summary>
        /// Null until set; null is also the default the writers use for it.
        /// </summary>
        private string _expression;
        private int _expressionSetCount;
        /// <summary>
        /// Starts at Ascending, the same default that GetBimlAttributeFragment and GetJson pass, so
        /// all three must change together.
        /// </summary>
        private AdfDataflowWindowSortDirection _direction = AdfDataflowWindowSortDirection.Ascending;
        private int _directionSetCount;
        /// <summary>
        /// Starts at false, which matches the default(bool) given to the writers.
        /// </summary>
        private bool _isNullsFirst;
        private int _isNullsFirstSetCount;

        /// <summary>
        /// Adds no setup of its own; the fields' initial values are all the node starts with.
        /// </summary>
        public AstAdfDataflowWindowSortColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Expression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Expression
        {
            get { return _expression; }
            set { SetValue(ref _expression, value, "Expression", ref _expressionSetCount); }
        }

        [AstXNameBinding("Direction", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AdfDataflowWindowSortDirection Direction
        {
            get { return _direction; }
            set { SetValue(ref _direction, value, "Direction", ref _directionSetCount); }
        }

        [AstXNameBinding("IsNullsFirst", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsNullsFirst
        {
            get { return _isNullsFirst; }
            set { SetValue(ref _isNullsFirst, value, "IsNullsFirst", ref _isNullsFirstSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            // Hides the base's static type name; callers get this text only by naming this type.
            get { return "AstAdfDataflowWindowSortColumnNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The element name this node answers to in markup is SortColumn.
            return "SortColumn";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Compared as XName with no namespace. Each handled attribute returns early, and all
            // others reach the base.
            if (attribute.Name == "Expression")
            {
                ParseAttributeValue<string>(attribute, "Expression", value => Expression = value);
                return;
            }

            if (attribute.Name == "Direction")
            {
                // The attribute text is parsed into the enum type, and the result goes through the
                // setter rather than the field.
                ParseAttributeValue<AdfDataflowWindowSortDirection>(attribute, "Direction", value => Direction = value);
                return;
            }

            if (attribute.Name == "IsNullsFirst")
            {
                ParseAttributeValue<bool>(attribute, "IsNullsFirst", value => IsNullsFirst = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes go out first, then these three in a fixed order.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Expression", Expression, null);
            // Ascending here mirrors the field initializer.
            EmitAttribute(builder, "Direction", Direction, AdfDataflowWindowSortDirection.Ascending);
            EmitAttribute(builder, "IsNullsFirst", IsNullsFirst, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node that carries only the XML mapping; DuplicateInto supplies the
            // three values.
            return new AstAdfDataflowWindowSortColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first, then the type check; a target of another type raises
            // ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataflowWindowSortColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Expression = Expression;
            result.Direction = Direction;
            result.IsNullsFirst = IsNullsFirst;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so an unrelated type throws InvalidCastException after the
            // base merge has run. All three values are then overwritten, defaults included.
            var node = (AstAdfDataflowWindowSortColumnNode)frameworkItem;
            Expression = node.Expression;
            Direction = node.Direction;
            IsNullsFirst = node.IsNullsFirst;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call gets the requested name and its own name, and the base call runs as well.
            EmitAttributeXml(propertyName, "Expression", Expression);
            EmitAttributeXml(propertyName, "Direction", Direction);
            EmitAttributeXml(propertyName, "IsNullsFirst", IsNullsFirst);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Unknown names go to the base. The enum and bool values come back boxed.
            switch (propertyName)
            {
                case "Expression":
                    return Expression;
                case "Direction":
                    return Direction;
                case "IsNullsFirst":
                    return IsNullsFirst;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base and each append, so every call
            // sees the value left by the previous one.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Expression", Expression, null);
            // Ascending is the default here, the same as in the Biml writer.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Direction", Direction, AdfDataflowWindowSortDirection.Ascending);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsNullsFirst", IsNullsFirst, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataflowWindowSortColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals compares the strings by content and treats two nulls as equal.
            // For example, two nodes with the same expression and direction but IsNullsFirst true
            // against false are not equal.
            return Equals(Expression, node.Expression)
                && Equals(Direction, node.Direction)
                && Equals(IsNullsFirst, node.IsNullsFirst);
        }
    }
}
