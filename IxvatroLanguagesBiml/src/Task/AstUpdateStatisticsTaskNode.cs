/*
 * Models an update-statistics maintenance task with two selection-mode enums and an ordered list
 * of object names, and carries them between Biml XML, Biml text, JSON and node copies. The two
 * modes are parsed from attributes and the names from an Objects child element. The emit,
 * duplicate, merge and JSON overrides run the base version first and then add these three values.
 * The Objects list is created in the constructor and has no setter, so duplication and merging
 * refill the existing list in place instead of replacing it. Equality compares both modes and the
 * list item by item, in order.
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
    public partial class AstUpdateStatisticsTaskNode : AstTaskNode
    {
        /// <summary>
        /// Both mode fields start at their enum's default value, which is also the default passed
        /// to the Biml and JSON writers below.
        /// </summary>
        private MaintenancePlanDatabaseSelectionMode _databaseSelectionMode;
        /// <summary>
        /// This and _objectSelectionModeSetCount are passed by reference to SetValue with their
        /// mode field on each assignment.
        /// </summary>
        private int _databaseSelectionModeSetCount;
        private MaintenancePlanObjectSelectionMode _objectSelectionMode;
        private int _objectSelectionModeSetCount;
        /// <summary>
        /// Created in the constructor and exposed through a getter only, so callers change its
        /// contents, never the reference.
        /// </summary>
        private List<string> _objects;

        public AstUpdateStatisticsTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Creating the list here keeps Objects non-null from construction on, for parsing, for
            // HasAnyBimlChildNodes and for copying.
            _objects = new List<string>();
        }

        [AstXNameBinding("DatabaseSelectionMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode
        {
            get { return _databaseSelectionMode; }
            set { SetValue(ref _databaseSelectionMode, value, "DatabaseSelectionMode", ref _databaseSelectionModeSetCount); }
        }

        [AstXNameBinding("ObjectSelectionMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MaintenancePlanObjectSelectionMode ObjectSelectionMode
        {
            get { return _objectSelectionMode; }
            set { SetValue(ref _objectSelectionMode, value, "ObjectSelectionMode", ref _objectSelectionModeSetCount); }
        }

        /// <summary>
        /// Emission writes an Objects wrapper holding one Object element per entry, and ParseChild
        /// looks for the same Objects wrapper.
        /// </summary>
        [AstXNameBinding("Object", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Objects
        {
            // Returns the live list, so names a caller adds change this node directly.
            get { return _objects; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstUpdateStatisticsTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "UpdateStatisticsTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognized attribute is parsed as its enum type and assigned through the
            // property; the return keeps the base parser from also handling it. Names are compared
            // as unqualified XNames.
            if (attribute.Name == "DatabaseSelectionMode")
            {
                ParseAttributeValue<MaintenancePlanDatabaseSelectionMode>(attribute, "DatabaseSelectionMode", value => DatabaseSelectionMode = value);
                return;
            }

            if (attribute.Name == "ObjectSelectionMode")
            {
                ParseAttributeValue<MaintenancePlanObjectSelectionMode>(attribute, "ObjectSelectionMode", value => ObjectSelectionMode = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // IsElement is given the parser context along with the expected name; a matching
            // Objects wrapper is read into the existing list, and any other child goes to the base
            // class.
            if (IsElement(child, "Objects", context))
            {
                ParseValueList(child, Objects);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The enum default is passed as each attribute's default value, the same value the
            // fields start with.
            EmitAttribute(builder, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            EmitAttribute(builder, "ObjectSelectionMode", ObjectSelectionMode, default(MaintenancePlanObjectSelectionMode));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitValueList is evaluated before hasChildren so the list is always written; with
            // the operands swapped, a true result from the base would short-circuit the call and
            // the Objects output would be skipped.
            hasChildren = EmitValueList(builder, indentCount, "Objects", "Object", Objects) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True as soon as there is one object name, even when the base has no children; an
            // empty list leaves the answer to the base.
            return Objects.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Returns the base list unchanged: the Objects entries are plain strings, not
            // framework items, so none are added.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds a node of this type under the given parent carrying only the two XmlMapping
            // names; its modes keep their starting values and its list is empty until
            // DuplicateInto fills them.
            return new AstUpdateStatisticsTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The type check comes after the base call, so a wrong target is rejected only once
            // the base copy has run.
            var result = targetItem as AstUpdateStatisticsTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.DatabaseSelectionMode = DatabaseSelectionMode;
            result.ObjectSelectionMode = ObjectSelectionMode;
            // Clearing first makes the target end with exactly this node's names in the same
            // order: a target holding [x] and a source holding [a, b] gives [a, b], not [x, a, b].
            // The strings are shared; the lists stay separate.
            result.Objects.Clear();
            result.Objects.AddRange(Objects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a node of another type throws InvalidCastException after the base
            // merge has run.
            var node = (AstUpdateStatisticsTaskNode)frameworkItem;
            DatabaseSelectionMode = node.DatabaseSelectionMode;
            ObjectSelectionMode = node.ObjectSelectionMode;
            // The source must be another node: with the same instance, Clear would empty the very
            // list AddRange then reads from.
            Objects.Clear();
            Objects.AddRange(node.Objects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DatabaseSelectionMode", DatabaseSelectionMode);
            EmitAttributeXml(propertyName, "ObjectSelectionMode", ObjectSelectionMode);
            // Objects is written as an Objects wrapper of Object items, the same names
            // GetBimlChildFragment uses.
            EmitValueListXml(propertyName, "Objects", "Object", Objects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DatabaseSelectionMode":
                    return DatabaseSelectionMode;
                case "ObjectSelectionMode":
                    return ObjectSelectionMode;
                case "Objects":
                    // Returns the list itself, not a copy.
                    return Objects;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ObjectSelectionMode", ObjectSelectionMode, default(MaintenancePlanObjectSelectionMode));
            // The list goes through AppendJsonCollection, which, unlike AppendJsonValue, also gets
            // includeEmptyCollections and the flags for nested output.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Objects", Objects);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstUpdateStatisticsTaskNode;
            // Returns false for null, for another node type, and when the base structure differs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // SequenceEqual compares in order with the default string comparer, so [a, b] and [b,
            // a] are not equal, and lists of different lengths never are.
            return Equals(DatabaseSelectionMode, node.DatabaseSelectionMode)
                && Equals(ObjectSelectionMode, node.ObjectSelectionMode)
                && System.Linq.Enumerable.SequenceEqual(Objects, node.Objects);
        }
    }
}
