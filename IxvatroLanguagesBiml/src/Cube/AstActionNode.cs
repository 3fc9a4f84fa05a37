/*
 * Models a cube action as a named node with two settings: a free-text Target and a TargetType that
 * starts as Cube. Values come in through ParseAttribute when markup is read, or through the
 * setters. Every other member reads or copies those two fields into Biml text, XML, JSON,
 * duplicates, merges and structural comparison. Duplication takes two calls in order:
 * DuplicateHusk makes an empty node of this type, then DuplicateInto copies the base state and
 * both settings into it.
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

namespace Ixvatro.Languages.Biml.Cube
{
    public partial class AstActionNode : AstNamedNode
    {
        /// <summary>
        /// Held as plain text; nothing in this class resolves it to a node, unlike a reference
        /// property.
        /// </summary>
        private string _target;
        /// <summary>
        /// Passed by reference to SetValue together with the field on each assignment, so the
        /// helper can update it.
        /// </summary>
        private int _targetSetCount;
        /// <summary>
        /// Starts as Cube, the same value passed as the default when emitting Biml and JSON, so the
        /// starting state and the emitted default agree.
        /// </summary>
        private ActionTargetType _targetType = ActionTargetType.Cube;
        private int _targetTypeSetCount;

        public AstActionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Target", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Target
        {
            get { return _target; }
            set { SetValue(ref _target, value, "Target", ref _targetSetCount); }
        }

        [AstXNameBinding("TargetType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ActionTargetType TargetType
        {
            get { return _targetType; }
            set { SetValue(ref _targetType, value, "TargetType", ref _targetTypeSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstActionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Action";
        }

        /// <summary>
        /// Attributes are matched by unqualified name, because a string converts to an XName with
        /// no namespace. Each match parses the text into the property's type and assigns it through
        /// the setter, and any unmatched attribute goes to the base class.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Target")
            {
                ParseAttributeValue<string>(attribute, "Target", value => Target = value);
                return;
            }

            if (attribute.Name == "TargetType")
            {
                // The text is parsed as an ActionTargetType here rather than kept as a string.
                ParseAttributeValue<ActionTargetType>(attribute, "TargetType", value => TargetType = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Target", Target, null);
            // Base attributes are written first; the defaults passed are null for Target and Cube
            // for TargetType, matching each field's starting value.
            EmitAttribute(builder, "TargetType", TargetType, ActionTargetType.Cube);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer fills the new node's existing XmlMapping; Target and
            // TargetType are left for DuplicateInto.
            return new AstActionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so on a target of the wrong type the
            // inherited state is already written when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstActionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Both values go through the target's setters, so the target's SetValue path runs as
            // it does for any other assignment.
            result.Target = Target;
            result.TargetType = TargetType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so a source of another type throws InvalidCastException here, unlike
            // the ArgumentException in DuplicateInto.
            var node = (AstActionNode)frameworkItem;
            Target = node.Target;
            TargetType = node.TargetType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Target", Target);
            EmitAttributeXml(propertyName, "TargetType", TargetType);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Unknown names fall through to the base; TargetType comes back as a boxed enum, not
            // as text.
            switch (propertyName)
            {
                case "Target":
                    return Target;
                case "TargetType":
                    return TargetType;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Inherited values are appended first; includeLeadingComma is passed by reference
            // through every call, so each append sees the state left by the one before.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Target", Target, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetType", TargetType, ActionTargetType.Cube);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstActionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals treats two null Targets as equal and compares the boxed
            // TargetType enums by value; for example, two actions with no Target and TargetType
            // Cube match once the base comparison passes.
            return Equals(Target, node.Target)
                && Equals(TargetType, node.TargetType);
        }
    }
}
