/*
 * Abstract base for recursive data factory sources that also carry a modified-date-time window as
 * two string attributes, ModifiedDateTimeStart and ModifiedDateTimeEnd. Every override first
 * defers to AstAdfRecursiveSourceBaseNode and then handles Start before End. Parsing, Biml and
 * JSON output, duplication, merging, lookup and comparison therefore all treat the pair the same
 * way. Both values are kept as strings; nothing here parses them as dates or checks that Start
 * comes before End.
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
    public abstract partial class AstAdfModifiedDateTimeSourceBaseNode : AstAdfRecursiveSourceBaseNode
    {
        /// <summary>
        /// Start of the window as given in the markup; null until set.
        /// </summary>
        private string _modifiedDateTimeStart;
        /// <summary>
        /// Set counter for Start, handed to SetValue by reference with each assignment; End has its
        /// own counter.
        /// </summary>
        private int _modifiedDateTimeStartSetCount;
        /// <summary>
        /// End of the window, stored independently of Start with no ordering enforced.
        /// </summary>
        private string _modifiedDateTimeEnd;
        private int _modifiedDateTimeEndSetCount;

        protected AstAdfModifiedDateTimeSourceBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Both attributes bind as defining properties. Their name strings recur in parsing,
        /// emission, JSON and GetPropertyValue, so a rename must change all of them together.
        /// </summary>
        [AstXNameBinding("ModifiedDateTimeStart", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ModifiedDateTimeStart
        {
            get { return _modifiedDateTimeStart; }
            set { SetValue(ref _modifiedDateTimeStart, value, "ModifiedDateTimeStart", ref _modifiedDateTimeStartSetCount); }
        }

        [AstXNameBinding("ModifiedDateTimeEnd", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ModifiedDateTimeEnd
        {
            get { return _modifiedDateTimeEnd; }
            set { SetValue(ref _modifiedDateTimeEnd, value, "ModifiedDateTimeEnd", ref _modifiedDateTimeEndSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfModifiedDateTimeSourceBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Names are matched exactly, one at a time: "ModifiedDateTimeStart" and
            // "ModifiedDateTimeEnd" are read as strings here, and any other attribute goes to the
            // base parser.
            if (attribute.Name == "ModifiedDateTimeStart")
            {
                ParseAttributeValue<string>(attribute, "ModifiedDateTimeStart", value => ModifiedDateTimeStart = value);
                return;
            }

            if (attribute.Name == "ModifiedDateTimeEnd")
            {
                ParseAttributeValue<string>(attribute, "ModifiedDateTimeEnd", value => ModifiedDateTimeEnd = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Base attributes are written first, then Start, then End, with null passed as the
            // default value for both.
            EmitAttribute(builder, "ModifiedDateTimeStart", ModifiedDateTimeStart, null);
            EmitAttribute(builder, "ModifiedDateTimeEnd", ModifiedDateTimeEnd, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The as-cast accepts any subclass of this abstract type, so the check passes for a
            // target of any concrete subclass, not only the caller's own type.
            var result = targetItem as AstAdfModifiedDateTimeSourceBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Both bounds are copied together, after the inherited values.
            result.ModifiedDateTimeStart = ModifiedDateTimeStart;
            result.ModifiedDateTimeEnd = ModifiedDateTimeEnd;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: an item that is not of this type or a subclass throws
            // InvalidCastException after base.MergeFrom has run.
            var node = (AstAdfModifiedDateTimeSourceBaseNode)frameworkItem;
            ModifiedDateTimeStart = node.ModifiedDateTimeStart;
            ModifiedDateTimeEnd = node.ModifiedDateTimeEnd;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both attributes are offered to EmitAttributeXml on every call, together with the
            // requested propertyName.
            EmitAttributeXml(propertyName, "ModifiedDateTimeStart", ModifiedDateTimeStart);
            EmitAttributeXml(propertyName, "ModifiedDateTimeEnd", ModifiedDateTimeEnd);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names match ordinally and case-sensitively; unmatched names go to the base lookup.
            switch (propertyName)
            {
                case "ModifiedDateTimeStart":
                    return ModifiedDateTimeStart;
                case "ModifiedDateTimeEnd":
                    return ModifiedDateTimeEnd;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Start and then End are appended after the base fields, with includeLeadingComma
            // carried by reference through all three calls.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ModifiedDateTimeStart", ModifiedDateTimeStart, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ModifiedDateTimeEnd", ModifiedDateTimeEnd, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfModifiedDateTimeSourceBaseNode;
            // The type and base checks come first; then both bounds must be equal, and End is
            // compared only when Start matches.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(ModifiedDateTimeStart, node.ModifiedDateTimeStart)
                && Equals(ModifiedDateTimeEnd, node.ModifiedDateTimeEnd);
        }
    }
}
