/*
 * A concrete connection reference that adds one flag, RetainSameConnection, on top of
 * AstConnectionReferenceBaseNode and appears in Biml as an element named Connection. Each override
 * calls the base first, so the inherited Connection, Id and Expressions are handled before the
 * flag, and then reads, writes, copies or compares only that flag. DuplicateHusk makes an empty
 * node of this type that keeps the source's XML mapping names, and DuplicateInto copies the
 * values.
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

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstConnectionReferenceNode : AstConnectionReferenceBaseNode
    {
        /// <summary>
        /// Paired with a set-count field that the setter hands to SetValue by reference, as the
        /// inherited settings are.
        /// </summary>
        private bool _retainSameConnection;
        private int _retainSameConnectionSetCount;

        /// <summary>
        /// Public, unlike the abstract bases, so this type can be created directly, as
        /// DuplicateHusk does.
        /// </summary>
        public AstConnectionReferenceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("RetainSameConnection", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RetainSameConnection
        {
            get { return _retainSameConnection; }
            set { SetValue(ref _retainSameConnection, value, "RetainSameConnection", ref _retainSameConnectionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstConnectionReferenceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The element name is "Connection", not the class name, so these nodes are parsed and
            // written as Connection elements.
            return "Connection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only this attribute is handled here; ConnectionName and Id fall through to the base
            // parser.
            if (attribute.Name == "RetainSameConnection")
            {
                ParseAttributeValue<bool>(attribute, "RetainSameConnection", value => RetainSameConnection = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Passed with default(bool), that is false, after the base has written ConnectionName
            // and Id.
            EmitAttribute(builder, "RetainSameConnection", RetainSameConnection, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // XmlMapping = { ... } sets properties on the new node's existing mapping object
            // rather than replacing it, and the right-hand XmlMapping refers to this source node,
            // so the husk keeps the source's property and element names but no property values.
            return new AstConnectionReferenceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // By now the base has already checked for AstConnectionReferenceBaseNode and copied
            // its part; this check rejects targets of the base type that are not this class.
            var result = targetItem as AstConnectionReferenceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.RetainSameConnection = RetainSameConnection;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Hard cast after the base merge, so a source of another type throws
            // InvalidCastException; the flag is then overwritten unconditionally.
            var node = (AstConnectionReferenceNode)frameworkItem;
            RetainSameConnection = node.RetainSameConnection;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "RetainSameConnection", RetainSameConnection);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only the flag is answered here; Connection, Id and Expressions are answered by the
            // base.
            switch (propertyName)
            {
                case "RetainSameConnection":
                    return RetainSameConnection;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RetainSameConnection", RetainSameConnection, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstConnectionReferenceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Reached only when the type check and every inherited comparison passed, so the flag
            // is the last difference checked.
            return Equals(RetainSameConnection, node.RetainSameConnection);
        }
    }
}
