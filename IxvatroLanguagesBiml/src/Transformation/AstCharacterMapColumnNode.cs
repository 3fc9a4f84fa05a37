/*
 * Models one column entry of a character-mapping transformation as a node that moves between Biml
 * markup, XML, JSON and an in-memory tree. Its own state is a string mapping type, a boolean
 * replace flag and a list of mapping options. The Biml, XML and JSON writers call the base class
 * first and then add these three members, so inherited data is written first. Duplication takes
 * two steps: DuplicateHusk builds an empty node under a new parent, and DuplicateInto then copies
 * the values into it. MergeFrom, GetPropertyValue and StructureEquals handle the same three
 * members by name.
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

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstCharacterMapColumnNode : AstDataflowColumnMappingNode
    {
        /// <summary>
        /// Each value field has a set-count field beside it, and both are passed by reference to
        /// SetValue on every property assignment.
        /// </summary>
        private string _mappingType;
        private int _mappingTypeSetCount;
        private bool _replaceExisting;
        private int _replaceExistingSetCount;
        private List<CharacterMappingOptions> _mappingOptions;

        public AstCharacterMapColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The list is created here and never replaced, because MappingOptions has no setter.
            // Every later change, including those made by DuplicateInto and MergeFrom, edits this
            // one list in place.
            _mappingOptions = new List<CharacterMappingOptions>();
        }

        [AstXNameBinding("MappingType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MappingType
        {
            get { return _mappingType; }
            set { SetValue(ref _mappingType, value, "MappingType", ref _mappingTypeSetCount); }
        }

        [AstXNameBinding("ReplaceExisting", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ReplaceExisting
        {
            get { return _replaceExisting; }
            set { SetValue(ref _replaceExisting, value, "ReplaceExisting", ref _replaceExistingSetCount); }
        }

        [AstXNameBinding("MappingOption", PropertyRole.Definition, SchemaType.Child, false)]
        public List<CharacterMappingOptions> MappingOptions
        {
            get { return _mappingOptions; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCharacterMapColumnNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute returns right after it is parsed, so base.ParseAttribute
            // only sees names this class does not handle.
            if (attribute.Name == "MappingType")
            {
                ParseAttributeValue<string>(attribute, "MappingType", value => MappingType = value);
                return;
            }

            if (attribute.Name == "ReplaceExisting")
            {
                ParseAttributeValue<bool>(attribute, "ReplaceExisting", value => ReplaceExisting = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Options arrive as one wrapper element holding simple values. They are read with
            // ParseValueList into the existing list rather than parsed as child nodes.
            if (IsElement(child, "MappingOptions", context))
            {
                ParseValueList(child, MappingOptions);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "MappingType", MappingType, null);
            // MappingType is passed with null and ReplaceExisting with default(bool), which is
            // false, so the writer gets each property's default next to its value.
            EmitAttribute(builder, "ReplaceExisting", ReplaceExisting, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitValueList is on the left of || so it runs every time. Written as hasChildren ||
            // EmitValueList(...), a true result from the base would skip writing the options.
            // Example: the base returns true and two options are present; the options are still
            // written and the result stays true.
            hasChildren = EmitValueList(builder, indentCount, "MappingOptions", "MappingOption", MappingOptions) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True when at least one option exists, even if the base reports no children, so the
            // element is written with children.
            return MappingOptions.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Mapping options are plain values, not AST nodes, so nothing is added to the base
            // list.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names are carried over. All property values are left for
            // DuplicateInto to fill.
            return new AstCharacterMapColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base data when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCharacterMapColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.MappingType = MappingType;
            result.ReplaceExisting = ReplaceExisting;
            // Clear followed by AddRange keeps the target's own list object and copies the
            // elements into it. Adding or removing options on either list later does not affect
            // the other.
            result.MappingOptions.Clear();
            result.MappingOptions.AddRange(MappingOptions);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so merging from a node of another type throws
            // InvalidCastException rather than the ArgumentException used in DuplicateInto.
            var node = (AstCharacterMapColumnNode)frameworkItem;
            MappingType = node.MappingType;
            ReplaceExisting = node.ReplaceExisting;
            // Existing options are discarded, not combined. The result holds exactly the source's
            // options, in the source's order.
            MappingOptions.Clear();
            MappingOptions.AddRange(node.MappingOptions);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "MappingType", MappingType);
            EmitAttributeXml(propertyName, "ReplaceExisting", ReplaceExisting);
            EmitValueListXml(propertyName, "MappingOptions", "MappingOption", MappingOptions);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "MappingType":
                    return MappingType;
                case "ReplaceExisting":
                    return ReplaceExisting;
                case "MappingOptions":
                    // Returns the live list, so a caller that changes it changes this node.
                    return MappingOptions;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MappingType", MappingType, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReplaceExisting", ReplaceExisting, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "MappingOptions", MappingOptions);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCharacterMapColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Values are compared with object.Equals and options with SequenceEqual, which depends
            // on order: nodes with options A,B and B,A are not equal.
            return Equals(MappingType, node.MappingType)
                && Equals(ReplaceExisting, node.ReplaceExisting)
                && System.Linq.Enumerable.SequenceEqual(MappingOptions, node.MappingOptions);
        }
    }
}
