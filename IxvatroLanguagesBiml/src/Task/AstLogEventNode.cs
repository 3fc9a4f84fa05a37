/*
 * Holds one log event entry in the Biml tree: a required EventType string and an ordered list of
 * EventColumn values read from an EventColumns child element. Parsing, Biml and JSON output,
 * duplication, merging and structural comparison each call the base first and then handle these
 * two properties. Validate reports EventType as missing when its set counter is below 1, so the
 * counter, and not the string value, decides whether EventType was given.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstLogEventNode : AstNode
    {
        private string _eventType;
        private int _eventTypeSetCount;
        /// <summary>
        /// Created in the constructor and exposed without a setter, so callers fill or clear this
        /// one list instance instead of replacing it.
        /// </summary>
        private List<EventColumn> _eventColumns;

        public AstLogEventNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _eventColumns = new List<EventColumn>();
        }

        [AstXNameBinding("EventType", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string EventType
        {
            get { return _eventType; }
            set { SetValue(ref _eventType, value, "EventType", ref _eventTypeSetCount); }
        }

        /// <summary>
        /// The binding names EventColumn, while ParseChild and the emitters use EventColumns for
        /// the wrapper element and EventColumn for each entry.
        /// </summary>
        [AstXNameBinding("EventColumn", PropertyRole.Definition, SchemaType.Child, false)]
        public List<EventColumn> EventColumns
        {
            get { return _eventColumns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstLogEventNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "LogEvent";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "EventType")
            {
                ParseAttributeValue<string>(attribute, "EventType", value => EventType = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only a child element named EventColumns is handed, together with the existing list,
            // to ParseValueList; any other child goes to the base.
            if (IsElement(child, "EventColumns", context))
            {
                ParseValueList(child, EventColumns);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "EventType", EventType, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitValueList stands before the || so it always runs; with the operands the other
            // way round, a true from the base would skip writing the columns. Example: base true
            // and an empty list gives false || true = true.
            hasChildren = EmitValueList(builder, indentCount, "EventColumns", "EventColumn", EventColumns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-empty list answers true without asking the base.
            return EventColumns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Returns the base list unchanged; neither EventType nor the column list adds any
            // defined nodes.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Checks the counter, not the value: assigning null through the setter still passes
            // the counter to SetValue, while a count of 0 means EventType was never assigned.
            if (_eventTypeSetCount < 1)
            {
                ReportRequired(validationReporter, "EventType");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the XML mapping names; EventType and the columns are filled in later by
            // DuplicateInto.
            return new AstLogEventNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstLogEventNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.EventType = EventType;
            // Clears the target's list and adds the elements to it, so the two nodes keep separate
            // list instances; EventType is copied through the setter, and its counter is not
            // copied.
            result.EventColumns.Clear();
            result.EventColumns.AddRange(EventColumns);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstLogEventNode)frameworkItem;
            EventType = node.EventType;
            // The counter is copied after the setter and overwrites it, so Validate on this node
            // gives the same result as on the source: a source whose EventType was never set stays
            // unset here.
            _eventTypeSetCount = node._eventTypeSetCount;
            EventColumns.Clear();
            EventColumns.AddRange(node.EventColumns);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "EventType", EventType);
            EmitValueListXml(propertyName, "EventColumns", "EventColumn", EventColumns);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "EventType":
                    return EventType;
                case "EventColumns":
                    return EventColumns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EventType", EventType, null);
            // The column list goes through the collection writer with the full set of flags,
            // including includeEmptyCollections, which the scalar EventType does not receive.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "EventColumns", EventColumns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstLogEventNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // EventType uses string value equality, and two nulls count as equal; the columns must
            // match element by element in the same order, so the same columns in a different order
            // compare unequal.
            return Equals(EventType, node.EventType)
                && System.Linq.Enumerable.SequenceEqual(EventColumns, node.EventColumns);
        }
    }
}
