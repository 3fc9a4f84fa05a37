/*
 * Holds the compression settings of an Azure Blob destination as two enum-valued attributes,
 * CompressionLevel and CompressionType, and has no child elements. Values come in from Biml
 * attributes through ParseAttribute. They go out as Biml attributes, XML, JSON, copies, merges and
 * equality checks, each handled by an override that runs the base class step first and then
 * processes both properties in the same order. Both setters go through SetValue with a
 * per-property counter rather than writing the field. As a result, parsing, duplication and
 * merging all change values through the same setter logic.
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

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstAzureBlobCompressionNode : AstNode
    {
        /// <summary>
        /// Each value field is paired with a counter that the setter passes by reference to
        /// SetValue; the counters are read nowhere else in this class.
        /// </summary>
        private AzureBlobCompressionLevel _compressionLevel;
        private int _compressionLevelSetCount;
        private AzureBlobCompressionType _compressionType;
        private int _compressionTypeSetCount;

        public AstAzureBlobCompressionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("CompressionLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AzureBlobCompressionLevel CompressionLevel
        {
            get { return _compressionLevel; }
            // Writing _compressionLevel directly would bypass SetValue and its counter; the string
            // names the property for SetValue.
            set { SetValue(ref _compressionLevel, value, "CompressionLevel", ref _compressionLevelSetCount); }
        }

        [AstXNameBinding("CompressionType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AzureBlobCompressionType CompressionType
        {
            get { return _compressionType; }
            // Same pattern as CompressionLevel, with its own counter.
            set { SetValue(ref _compressionType, value, "CompressionType", ref _compressionTypeSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureBlobCompressionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // "Compression" is the child element name that AstAzureBlobDestinationNode checks for
            // when parsing its Compression property.
            return "Compression";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Attribute names are compared exactly; unrecognised attributes go to the base class.
            if (attribute.Name == "CompressionLevel")
            {
                // ParseAttributeValue is given the enum type, and the callback assigns the result
                // through the property setter.
                ParseAttributeValue<AzureBlobCompressionLevel>(attribute, "CompressionLevel", value => CompressionLevel = value);
                return;
            }

            if (attribute.Name == "CompressionType")
            {
                ParseAttributeValue<AzureBlobCompressionType>(attribute, "CompressionType", value => CompressionType = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The enum default is passed to EmitAttribute as the default value for comparison;
            // GetJson passes the same defaults to AppendJsonValue.
            EmitAttribute(builder, "CompressionLevel", CompressionLevel, default(AzureBlobCompressionLevel));
            EmitAttribute(builder, "CompressionType", CompressionType, default(AzureBlobCompressionType));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds a blank node of the same type under the new parent, keeping only the XML
            // mapping names; DuplicateInto supplies the values.
            return new AstAzureBlobCompressionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong-type target already holds the
            // base data when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAzureBlobCompressionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Copied through the target's public setters, so SetValue also runs on the target.
            result.CompressionLevel = CompressionLevel;
            result.CompressionType = CompressionType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a source of another type throws InvalidCastException after the base
            // merge.
            var node = (AstAzureBlobCompressionNode)frameworkItem;
            // Source values overwrite this node's values unconditionally, even when the source
            // holds the enum defaults.
            CompressionLevel = node.CompressionLevel;
            CompressionType = node.CompressionType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call receives the requested property name together with one candidate name, in
            // the same order as the other overrides.
            EmitAttributeXml(propertyName, "CompressionLevel", CompressionLevel);
            EmitAttributeXml(propertyName, "CompressionType", CompressionType);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact-name lookup; unknown names are resolved by the base class.
            switch (propertyName)
            {
                case "CompressionLevel":
                    return CompressionLevel;
                case "CompressionType":
                    return CompressionType;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Whether a value equal to its enum default is written depends on
            // includeDefaultValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionLevel", CompressionLevel, default(AzureBlobCompressionLevel));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionType", CompressionType, default(AzureBlobCompressionType));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAzureBlobCompressionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Uses the static object.Equals, which boxes both enum values and compares them by
            // value; && stops at the first mismatch.
            return Equals(CompressionLevel, node.CompressionLevel)
                && Equals(CompressionType, node.CompressionType);
        }
    }
}
