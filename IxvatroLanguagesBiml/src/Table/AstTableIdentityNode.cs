/*
 * Represents an identity key on a table, with two integer settings, Seed and Increment, that both
 * start at 1 and are written under the element name Identity. Both values are parsed straight from
 * their attributes into the properties, so this file has no binding step and no ForceNull or
 * Validate override. Duplication, merging, markup, XML and JSON output and structural comparison
 * copy or compare the two integers after the base class has handled its own properties.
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
    public partial class AstTableIdentityNode : AstTableKeyBaseNode
    {
        /// <summary>
        /// The initial 1 matches the default passed to EmitAttribute and AppendJsonValue, so those
        /// helpers compare against the value the node starts with.
        /// </summary>
        private int _seed = 1;
        /// <summary>
        /// Counter passed by ref to SetValue together with _seed.
        /// </summary>
        private int _seedSetCount;
        /// <summary>
        /// Same initial 1 as _seed, and likewise matched by the default given to the output
        /// helpers.
        /// </summary>
        private int _increment = 1;
        /// <summary>
        /// Counter passed by ref to SetValue together with _increment.
        /// </summary>
        private int _incrementSetCount;

        public AstTableIdentityNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Plain integer setting; parsing, duplication and merging all write it through this setter
        /// and SetValue.
        /// </summary>
        [AstXNameBinding("Seed", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Seed
        {
            get { return _seed; }
            set { SetValue(ref _seed, value, "Seed", ref _seedSetCount); }
        }

        /// <summary>
        /// Same handling as Seed, with its own counter and attribute name.
        /// </summary>
        [AstXNameBinding("Increment", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Increment
        {
            get { return _increment; }
            set { SetValue(ref _increment, value, "Increment", ref _incrementSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableIdentityNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Identity";
        }

        /// <summary>
        /// Each recognised attribute is converted to int by ParseAttributeValue and stored through
        /// the property setter, then returns early; any other attribute name goes to the base
        /// parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Seed")
            {
                ParseAttributeValue<int>(attribute, "Seed", value => Seed = value);
                return;
            }

            if (attribute.Name == "Increment")
            {
                ParseAttributeValue<int>(attribute, "Increment", value => Increment = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Writes base attributes, then Seed and Increment, each given 1 as the default to compare
        /// against.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Seed", Seed, 1);
            EmitAttribute(builder, "Increment", Increment, 1);
        }

        /// <summary>
        /// Creates an empty identity node under parentItem with the same XmlMapping names; Seed and
        /// Increment start at 1 until DuplicateInto copies them.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstTableIdentityNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// After the base copy and the type check, both integers are copied as plain values; no
        /// mapping is needed because neither is a reference.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTableIdentityNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Seed = Seed;
            result.Increment = Increment;
        }

        /// <summary>
        /// Both values are assigned unconditionally from the other node, so a node still at 1
        /// overwrites non-default values here; the cast throws InvalidCastException for another
        /// node type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTableIdentityNode)frameworkItem;
            Seed = node.Seed;
            Increment = node.Increment;
        }

        /// <summary>
        /// Calls the helper for both Seed and Increment whatever propertyName is, after the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Seed", Seed);
            EmitAttributeXml(propertyName, "Increment", Increment);
        }

        /// <summary>
        /// Returns the boxed int for "Seed" or "Increment"; all other keys go to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Seed":
                    return Seed;
                case "Increment":
                    return Increment;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Seed is appended before Increment, each with default 1 and the includeDefaultValues
        /// flag, sharing the by-ref comma state with the base entries.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Seed", Seed, 1);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Increment", Increment, 1);
        }

        /// <summary>
        /// Requires the same type, a true base comparison and equal integers; for example, Seed 1
        /// and Increment 1 against Seed 1 and Increment 2 fails at the Increment check.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstTableIdentityNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Seed, node.Seed)
                && Equals(Increment, node.Increment);
        }
    }
}
