/*
 * Describes a custom task by three optional strings, CreationName, ObjectData and TaskContact,
 * which map one-to-one to attributes of the CustomTask element and to JSON properties of the same
 * names. Every member calls its base first and then handles the three in that same order:
 * ParseAttribute reads them, GetBimlAttributeFragment and EmitXmlForProperty write them,
 * DuplicateInto and MergeFrom copy them, and GetPropertyValue, GetJson and StructureEquals expose
 * or compare them. None of them is a reference or a collection, so this class has no binding step
 * and validates nothing.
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
    public partial class AstCustomTaskNode : AstTaskNode
    {
        /// <summary>
        /// All three strings start null, which is also the default argument passed when they are
        /// emitted to Biml and JSON.
        /// </summary>
        private string _creationName;
        private int _creationNameSetCount;
        private string _objectData;
        private int _objectDataSetCount;
        private string _taskContact;
        private int _taskContactSetCount;

        public AstCustomTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Each setter passes the new value, the property name and its set-count field by ref to
        /// SetValue rather than writing the field directly.
        /// </summary>
        [AstXNameBinding("CreationName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CreationName
        {
            get { return _creationName; }
            set { SetValue(ref _creationName, value, "CreationName", ref _creationNameSetCount); }
        }

        [AstXNameBinding("ObjectData", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ObjectData
        {
            get { return _objectData; }
            set { SetValue(ref _objectData, value, "ObjectData", ref _objectDataSetCount); }
        }

        [AstXNameBinding("TaskContact", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TaskContact
        {
            get { return _taskContact; }
            set { SetValue(ref _taskContact, value, "TaskContact", ref _taskContactSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCustomTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "CustomTask";
        }

        /// <summary>
        /// Tests the three names in turn and returns on the first match; an attribute matching none
        /// of them goes to the base parser. Example: ObjectData="abc" is parsed as a string and
        /// assigned through the ObjectData setter.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CreationName")
            {
                ParseAttributeValue<string>(attribute, "CreationName", value => CreationName = value);
                return;
            }

            if (attribute.Name == "ObjectData")
            {
                ParseAttributeValue<string>(attribute, "ObjectData", value => ObjectData = value);
                return;
            }

            if (attribute.Name == "TaskContact")
            {
                ParseAttributeValue<string>(attribute, "TaskContact", value => TaskContact = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // These are written after the base attributes in declaration order, each with null as
            // its default argument.
            EmitAttribute(builder, "CreationName", CreationName, null);
            EmitAttribute(builder, "ObjectData", ObjectData, null);
            EmitAttribute(builder, "TaskContact", TaskContact, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of the same type under parentItem, and the nested initializer
            // sets the names on the new node's own XmlMapping. Property values are not copied
            // here; DuplicateInto copies them.
            return new AstCustomTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target is type-checked after the base copy has run, and a target of another type
            // throws ArgumentException.
            var result = targetItem as AstCustomTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Strings are immutable, so assigning them leaves the two nodes sharing nothing that
            // either one could later change.
            result.CreationName = CreationName;
            result.ObjectData = ObjectData;
            result.TaskContact = TaskContact;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of another type throws
            // InvalidCastException. Null values from node overwrite non-null values here.
            var node = (AstCustomTaskNode)frameworkItem;
            CreationName = node.CreationName;
            ObjectData = node.ObjectData;
            TaskContact = node.TaskContact;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "CreationName", CreationName);
            EmitAttributeXml(propertyName, "ObjectData", ObjectData);
            EmitAttributeXml(propertyName, "TaskContact", TaskContact);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names handled by this switch are answered before the base is asked, so they shadow
            // any base property of the same name; unknown names fall through to the base.
            switch (propertyName)
            {
                case "CreationName":
                    return CreationName;
                case "ObjectData":
                    return ObjectData;
                case "TaskContact":
                    return TaskContact;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Each value is appended after the base's JSON, with includeLeadingComma passed by ref
            // so that the comma state carries from one append to the next.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CreationName", CreationName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ObjectData", ObjectData, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TaskContact", TaskContact, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCustomTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Uses static Equals on the strings, which is an ordinal, case-sensitive comparison
            // where two nulls are equal. A null or differently typed value fails before the base
            // comparison runs.
            return Equals(CreationName, node.CreationName)
                && Equals(ObjectData, node.ObjectData)
                && Equals(TaskContact, node.TaskContact);
        }
    }
}
