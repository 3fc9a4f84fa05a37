/*
 * Represents one boundary value as an AST node whose whole content is the text of its own XML
 * element. ParseSelf reads that text into Value and annotates the element, and GetBimlText writes
 * Value back out as element text. Duplication, merging, XML and JSON output and structural
 * equality each let the base class handle inherited state before dealing with Value. Every write
 * to Value goes through the property setter, which hands SetValue this property's own set counter.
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
    public partial class AstPartitionFunctionBoundaryValueNode : AstNode
    {
        /// <summary>
        /// Holds the element text. It is null until the node is parsed or assigned, and while it is
        /// null HasAnyBimlChildNodes falls back to the base answer.
        /// </summary>
        private string _value;
        private int _valueSetCount;

        public AstPartitionFunctionBoundaryValueNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// SchemaType.Self binds Value to the element itself rather than to an attribute or a
        /// child, which matches ParseSelf filling it from the element text.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Value
        {
            get { return _value; }
            set { SetValue(ref _value, value, "Value", ref _valueSetCount); }
        }

        /// <summary>
        /// Because it is marked new and static, this hides the base member of the same name rather
        /// than overriding it, so the string returned depends on the type named at the call site.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPartitionFunctionBoundaryValueNode"; }
        }

        /// <summary>
        /// Must stay equal to the element name that AstPartitionFunctionNode's collection factory
        /// tests for. Any other name makes that factory return null instead of creating this type.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "BoundaryValue";
        }

        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // The text is read before the annotations are added. The two AddAnnotation calls store
            // this node and the property name on the XElement, so the element can later be mapped
            // back to the node and to the property its text filled.
            Value = GetElementText(selfElement);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
            base.ParseSelf(selfElement, context);
        }

        protected override string GetBimlText()
        {
            return Value;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Any non-null Value counts, including an empty string. A boundary whose text is ""
            // therefore still reports content.
            return Value != null || base.HasAnyBimlChildNodes();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of the same type under the given parent, copying only the two
            // XmlMapping names. Value stays null here and is filled later by DuplicateInto.
            return new AstPartitionFunctionBoundaryValueNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The as-cast yields null both for a null target and for a target of another type, and
            // both cases end in the same ArgumentException.
            var result = targetItem as AstPartitionFunctionBoundaryValueNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Value = Value;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a frameworkItem of another type throws InvalidCastException,
            // not the ArgumentException that DuplicateInto raises.
            var node = (AstPartitionFunctionBoundaryValueNode)frameworkItem;
            // Overwrites unconditionally, so a source whose Value is null clears this node's
            // Value.
            Value = node.Value;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitTextXml(propertyName, "Value", Value);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Value":
                    return Value;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The trailing null is the default given for Value, matching the field's initial null.
            // includeLeadingComma is passed by ref, so this append sees the state the base output
            // left it in.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Value", Value, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstPartitionFunctionBoundaryValueNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals treats two nulls as equal and otherwise compares the string
            // contents. For example, "10" matches "10", but null does not match "".
            return Equals(Value, node.Value);
        }
    }
}
