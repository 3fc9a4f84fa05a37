/*
 * Adds a ReadBehavior enumeration value, defaulting to AdfReadBehavior.Query, to the queryable
 * source node, which already supplies the Query string. It carries the value through parsing, Biml
 * and XML output, duplication, merging, lookup by name, JSON output and structural comparison.
 * Each override handles or delegates to the inherited chain first, so dataset properties, then
 * Query, then ReadBehavior are processed in that order. The Query default is written in three
 * places: the initializer, the Biml writer and the JSON writer. Changing it means changing all
 * three.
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
    public abstract partial class AstAdfSalesforceSourceBaseNode : AstAdfQueryableSourceBaseNode
    {
        /// <summary>
        /// Starts as AdfReadBehavior.Query, so a node whose markup omits the attribute reads as
        /// Query.
        /// </summary>
        private AdfReadBehavior _readBehavior = AdfReadBehavior.Query;
        /// <summary>
        /// Counter passed by reference to SetValue with the field; no other member of this class
        /// reads it.
        /// </summary>
        private int _readBehaviorSetCount;

        protected AstAdfSalesforceSourceBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ReadBehavior", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AdfReadBehavior ReadBehavior
        {
            get { return _readBehavior; }
            // Parsing, duplication and merging all reach the field only through SetValue.
            set { SetValue(ref _readBehavior, value, "ReadBehavior", ref _readBehaviorSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfSalesforceSourceBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only an unqualified ReadBehavior attribute matches, because the literal converts to
            // an XName with no namespace.
            if (attribute.Name == "ReadBehavior")
            {
                // The generic argument asks the base helper to convert the attribute text to an
                // AdfReadBehavior value before assigning it.
                ParseAttributeValue<AdfReadBehavior>(attribute, "ReadBehavior", value => ReadBehavior = value);
                // Returning here keeps the base parser, and therefore the Query handling, from
                // seeing this attribute.
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // AdfReadBehavior.Query is passed as the default, matching the field initializer.
            EmitAttribute(builder, "ReadBehavior", ReadBehavior, AdfReadBehavior.Query);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy, including Query, runs first. The as-cast then yields null for a
            // target outside this hierarchy, which is rejected with an ArgumentException.
            var result = targetItem as AstAdfSalesforceSourceBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ReadBehavior = ReadBehavior;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast, so an item of another type throws InvalidCastException after the base
            // merge.
            var node = (AstAdfSalesforceSourceBaseNode)frameworkItem;
            ReadBehavior = node.ReadBehavior;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both names go to the helper, which decides whether the requested property is
            // ReadBehavior.
            EmitAttributeXml(propertyName, "ReadBehavior", ReadBehavior);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Case-sensitive match; the enum value is boxed on return, and any other name goes
                // to the base chain.
                case "ReadBehavior":
                    return ReadBehavior;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Uses the same AdfReadBehavior.Query default as the Biml writer, and
            // includeLeadingComma continues from the base output.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReadBehavior", ReadBehavior, AdfReadBehavior.Query);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfSalesforceSourceBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The boxed enum values compare by value. This step is reached only when the type
            // check and the inherited comparison, including Query, have already passed.
            return Equals(ReadBehavior, node.ReadBehavior);
        }
    }
}
