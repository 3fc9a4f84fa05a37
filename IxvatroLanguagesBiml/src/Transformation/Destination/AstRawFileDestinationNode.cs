/*
 * Models a raw-file destination in a data flow: a single-input transformation node holding a
 * reference to a raw file format and a write option that defaults to CreateAlways. ParseAttribute
 * does not resolve the format name. It queues it as an unbound reference, which BindReference
 * later resolves through a symbol table, while the write option is parsed straight into the enum.
 * The remaining overrides carry these two properties through Biml, XML and JSON output,
 * duplication, merging, lookup by name and structural comparison, and pass inherited work to the
 * base class.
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstRawFileDestinationNode : AstSingleInTransformationNode
    {
        private AstRawFileFormatNode _rawFileFormat;
        /// <summary>
        /// Passed by ref with the field on each SetReference call; nothing else in this class reads
        /// it.
        /// </summary>
        private int _rawFileFormatSetCount;
        /// <summary>
        /// The same CreateAlways value is given as the default to EmitAttribute in
        /// GetBimlAttributeFragment and to AppendJsonValue in GetJson, so changing it here needs
        /// the same change in both places.
        /// </summary>
        private RawFileDestinationWriteOption _writeOption = RawFileDestinationWriteOption.CreateAlways;
        private int _writeOptionSetCount;

        public AstRawFileDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("RawFileFormatName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstRawFileFormatNode RawFileFormat
        {
            get { return _rawFileFormat; }
            set
            {
                // The change hook runs after every assignment, including the null from ForceNull
                // and the assignments made by BindReference, DuplicateInto and MergeFrom.
                SetReference(ref _rawFileFormat, value, "RawFileFormat", ref _rawFileFormatSetCount);
                OnRawFileFormatChanged();
            }
        }

        partial void OnRawFileFormatChanged();

        [AstXNameBinding("WriteOption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public RawFileDestinationWriteOption WriteOption
        {
            get { return _writeOption; }
            set { SetValue(ref _writeOption, value, "WriteOption", ref _writeOptionSetCount); }
        }

        /// <summary>
        /// Declared with new, so the string returned depends on the static type it is read through,
        /// not on the runtime type of a node.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstRawFileDestinationNode"; }
        }

        /// <summary>
        /// Element local name for this node in Biml markup; it differs from FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "RawFileDestination";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "RawFileFormatName")
            {
                // The attribute is queued under the property name "RawFileFormat", and that is the
                // string BindReference matches, not the attribute name, so the two literals must
                // stay in step.
                AddUnboundReference("RawFileFormat", attribute, context);
                return;
            }

            if (attribute.Name == "WriteOption")
            {
                // Assigns through the property setter, so SetValue runs just as it does for any
                // other assignment.
                ParseAttributeValue<RawFileDestinationWriteOption>(attribute, "WriteOption", value => WriteOption = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "RawFileFormat")
            {
                // When lookup returns null, control falls through to the base BindReference with
                // the same arguments rather than returning false here.
                AstRawFileFormatNode referenceValue = LookupReference<AstRawFileFormatNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    RawFileFormat = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "RawFileFormat")
            {
                RawFileFormat = null;
            }

            // The base is called for every property name, including RawFileFormat after it has
            // been cleared above.
            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, then this node's two attributes in a fixed order.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "RawFileFormatName", RawFileFormat);
            EmitAttribute(builder, "WriteOption", WriteOption, RawFileDestinationWriteOption.CreateAlways);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of this type under the new parent and copies only the XML
            // mapping's property and element names; property values are copied by DuplicateInto,
            // not here.
            return new AstRawFileDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong-typed target already holds the
            // base properties when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstRawFileDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the mapping, while the enum value
            // is copied as is.
            result.RawFileFormat = DuplicateReference(RawFileFormat, duplicateMapping);
            result.WriteOption = WriteOption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException after
            // the base merge has already run.
            var node = (AstRawFileDestinationNode)frameworkItem;
            // The merged values overwrite this node's values, null included.
            RawFileFormat = node.RawFileFormat;
            WriteOption = node.WriteOption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both emitters are called whatever propertyName holds, and each receives the
            // requested name along with its own property name.
            EmitReferenceXml(propertyName, "RawFileFormat", "RawFileFormatName", RawFileFormat);
            EmitAttributeXml(propertyName, "WriteOption", WriteOption);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "RawFileFormat":
                    return RawFileFormat;
                case "WriteOption":
                    return WriteOption;
                default:
                    // Names not matched above, including misspelled ones, get whatever the base
                    // returns.
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "RawFileFormat", RawFileFormat);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "WriteOption", WriteOption, RawFileDestinationWriteOption.CreateAlways);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstRawFileDestinationNode;
            // Null or a non-matching type returns false without calling the base comparison.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The reference is compared with ReferenceStructureEquals rather than ==, and the
            // enums with static Equals, which compares the boxed values.
            return ReferenceStructureEquals(RawFileFormat, node.RawFileFormat)
                && Equals(WriteOption, node.WriteOption);
        }
    }
}
