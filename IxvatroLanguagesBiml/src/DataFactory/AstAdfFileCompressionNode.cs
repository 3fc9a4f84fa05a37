/*
 * Holds a compression child element with a required CompressionType string and an optional Level
 * string, each read from and written to an XML attribute of the same name. Each value has a
 * counter that the setters pass to SetValue by reference, and Validate reads that counter to
 * decide whether CompressionType was given. Every override runs its base version first and then
 * handles the two properties. This puts inherited attributes, XML, JSON and comparison results
 * ahead of or combined with these ones. DuplicateHusk makes the empty copy, and DuplicateInto
 * fills in both values.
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
    public partial class AstAdfFileCompressionNode : AstNode
    {
        /// <summary>
        /// Value of CompressionType; the counter below it is what Validate checks, not the value
        /// itself.
        /// </summary>
        private string _compressionType;
        private int _compressionTypeSetCount;
        /// <summary>
        /// Value of Level; its counter is passed to SetValue, but no method in this class reads it.
        /// </summary>
        private string _level;
        private int _levelSetCount;

        public AstAdfFileCompressionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The binding's last argument is true here and false for Level, and Validate reports only
        /// CompressionType as missing.
        /// </summary>
        [AstXNameBinding("CompressionType", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string CompressionType
        {
            get { return _compressionType; }
            set { SetValue(ref _compressionType, value, "CompressionType", ref _compressionTypeSetCount); }
        }

        [AstXNameBinding("Level", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Level
        {
            get { return _level; }
            set { SetValue(ref _level, value, "Level", ref _levelSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfFileCompressionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Compression";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The string converts to an XName with no namespace, so only an unqualified attribute
            // of exactly this name matches. A matched name returns at once so the base never sees
            // it, and any other name falls through to base.ParseAttribute.
            if (attribute.Name == "CompressionType")
            {
                ParseAttributeValue<string>(attribute, "CompressionType", value => CompressionType = value);
                return;
            }

            if (attribute.Name == "Level")
            {
                ParseAttributeValue<string>(attribute, "Level", value => Level = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Inherited attributes are written first, then CompressionType and then Level.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "CompressionType", CompressionType, null);
            EmitAttribute(builder, "Level", Level, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The counter alone decides. CompressionType is reported as required while
            // _compressionTypeSetCount is below 1, whatever CompressionType currently holds.
            if (_compressionTypeSetCount < 1)
            {
                ReportRequired(validationReporter, "CompressionType");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping is copied onto the new node; DuplicateInto copies
            // CompressionType and Level.
            return new AstAdfFileCompressionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target may be this class or a subclass; any other type raises ArgumentException,
            // and the base copy has already run by then.
            var result = targetItem as AstAdfFileCompressionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.CompressionType = CompressionType;
            result.Level = Level;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of another type throws InvalidCastException rather than
            // the ArgumentException used in DuplicateInto.
            var node = (AstAdfFileCompressionNode)frameworkItem;
            CompressionType = node.CompressionType;
            // Assigned after the setter call above, so this node's counter ends up equal to the
            // source's whatever the setter did to it. Validate's required check then follows the
            // merged-in node.
            _compressionTypeSetCount = node._compressionTypeSetCount;
            Level = node.Level;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each call gets the requested property name together with its own property name and
            // value, after the base has handled its properties.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "CompressionType", CompressionType);
            EmitAttributeXml(propertyName, "Level", Level);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // String switch cases compare ordinally, so a name must match exactly, case
                // included. Any name not listed is passed to the base.
                case "CompressionType":
                    return CompressionType;
                case "Level":
                    return Level;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base and both appends, so
            // each later value sees whether something was written before it.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionType", CompressionType, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Level", Level, null);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null, for a value of another type, or when the base comparison
            // fails.
            var node = value as AstAdfFileCompressionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // object.Equals counts two nulls as equal and compares strings ordinally. A null Level
            // on both nodes matches, while CompressionType values A and a do not.
            return Equals(CompressionType, node.CompressionType)
                && Equals(Level, node.Level);
        }
    }
}
