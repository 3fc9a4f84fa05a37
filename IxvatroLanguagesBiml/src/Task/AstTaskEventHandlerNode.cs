/*
 * Models an event handler element: a container task that also records which event it handles and a
 * script language setting. Both settings are enums read from and written to XML attributes.
 * EventType starts at OnError, and the emitters receive that same value as its default; Language
 * uses the enum's default value in both places. Each override handles the two properties in a
 * fixed order, EventType then Language, after the base class has handled its own part. Renaming
 * either attribute means changing the binding attribute, the parser, the emitters and the property
 * lookup together.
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
    public partial class AstTaskEventHandlerNode : AstContainerTaskBaseNode
    {
        /// <summary>
        /// Starts at OnError rather than the enum's default value; the emitters are also given
        /// OnError as the default, so the two must change together.
        /// </summary>
        private EventType _eventType = EventType.OnError;
        /// <summary>
        /// Each property has its own set counter, passed by reference to SetValue alongside its
        /// field.
        /// </summary>
        private int _eventTypeSetCount;
        /// <summary>
        /// Starts at default(TaskScriptLanguageType), which is the same value the emitters receive
        /// as this property's default.
        /// </summary>
        private TaskScriptLanguageType _language;
        private int _languageSetCount;

        public AstTaskEventHandlerNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("EventType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public EventType EventType
        {
            get { return _eventType; }
            // Parsed, duplicated and merged values all go through SetValue and this property's
            // counter.
            set { SetValue(ref _eventType, value, "EventType", ref _eventTypeSetCount); }
        }

        [AstXNameBinding("Language", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TaskScriptLanguageType Language
        {
            get { return _language; }
            set { SetValue(ref _language, value, "Language", ref _languageSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTaskEventHandlerNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The element name is Event, which is not the same as the class name.
            return "Event";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognized attribute is parsed and the method returns at once; any other
            // attribute goes on to base.ParseAttribute.
            if (attribute.Name == "EventType")
            {
                // The lambda assigns through the property, so the parsed value goes through
                // SetValue.
                ParseAttributeValue<EventType>(attribute, "EventType", value => EventType = value);
                return;
            }

            if (attribute.Name == "Language")
            {
                ParseAttributeValue<TaskScriptLanguageType>(attribute, "Language", value => Language = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // OnError is given as the default here to match the field initializer, rather than
            // default(EventType).
            EmitAttribute(builder, "EventType", EventType, EventType.OnError);
            EmitAttribute(builder, "Language", Language, default(TaskScriptLanguageType));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Produces an empty handler with only the XML mapping names copied; its EventType
            // stays OnError until DuplicateInto copies the real values.
            return new AstTaskEventHandlerNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTaskEventHandlerNode;
            if (result == null)
            {
                // This exception is thrown only after base.DuplicateInto has already run on the
                // target.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.EventType = EventType;
            result.Language = Language;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTaskEventHandlerNode)frameworkItem;
            // This is a direct cast, so another item type throws InvalidCastException; both values
            // from the source overwrite this node's settings.
            EventType = node.EventType;
            Language = node.Language;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "EventType", EventType);
            // Both attributes are offered for the same propertyName, in the same order the other
            // emitters use.
            EmitAttributeXml(propertyName, "Language", Language);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "EventType":
                    return EventType;
                case "Language":
                    return Language;
                default:
                    // Any other name, including one that differs only in case, goes to the base
                    // lookup.
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The ref includeLeadingComma carries state from the base output through both appends,
            // in order.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EventType", EventType, EventType.OnError);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Language", Language, default(TaskScriptLanguageType));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTaskEventHandlerNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Both enums must be equal for a match; if EventType differs, the Language comparison
            // is skipped.
            return Equals(EventType, node.EventType)
                && Equals(Language, node.Language);
        }
    }
}
