/*
 * Models a rebuild index task holding two enum values, a MaintenancePlanDatabaseSelectionMode and
 * a MaintenancePlanObjectSelectionMode, and carries them through Biml parsing and emission, JSON,
 * duplication, merging and structural comparison. Neither property is a reference, so there is no
 * binding step: ParseAttribute converts the attribute text straight to the enum and assigns it
 * through the setter. Each override runs or defers to the AstTaskNode base, and the same name
 * strings tie together parse, emit, lookup and JSON. No validation is added, so an unset mode
 * keeps the enum's default value.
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
    public partial class AstRebuildIndexTaskNode : AstTaskNode
    {
        /// <summary>
        /// Starts at the enum's default value, which is also the default passed to EmitAttribute
        /// and AppendJsonValue.
        /// </summary>
        private MaintenancePlanDatabaseSelectionMode _databaseSelectionMode;
        /// <summary>
        /// Passed by reference to SetValue with the field; nothing else in this class reads it.
        /// </summary>
        private int _databaseSelectionModeSetCount;
        private MaintenancePlanObjectSelectionMode _objectSelectionMode;
        private int _objectSelectionModeSetCount;

        /// <summary>
        /// Only forwards the parent; both modes stay at their enum defaults until set.
        /// </summary>
        public AstRebuildIndexTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The attribute name equals the property name, so the same string serves markup and
        /// property lookups.
        /// </summary>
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

        public static new string FriendlyTypeNameStatic
        {
            // Hides the base static of the same name; the string returned depends on the type
            // named in the call.
            get { return "AstRebuildIndexTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name in Biml markup, without the Ast prefix and Node suffix.
            return "RebuildIndexTask";
        }

        /// <summary>
        /// Claims only the two mode attributes and returns after each; any other name goes to the
        /// base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DatabaseSelectionMode")
            {
                // ParseAttributeValue converts the text to the enum type, and the lambda assigns
                // it through the setter.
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

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, then the two modes.
            base.GetBimlAttributeFragment(builder);
            // default(MaintenancePlanDatabaseSelectionMode) is the enum's zero value, supplied as
            // this attribute's default.
            EmitAttribute(builder, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            EmitAttribute(builder, "ObjectSelectionMode", ObjectSelectionMode, default(MaintenancePlanObjectSelectionMode));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Empty node of this type with the XML mapping names copied; the modes are filled in
            // by DuplicateInto.
            return new AstRebuildIndexTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstRebuildIndexTaskNode;
            // A null target or one of another type makes the cast yield null and raises
            // ArgumentException.
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Enum values are copied directly; no duplicate mapping is needed because neither
            // property is a reference.
            result.DatabaseSelectionMode = DatabaseSelectionMode;
            result.ObjectSelectionMode = ObjectSelectionMode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Hard cast, so an item of another type throws InvalidCastException after the base
            // merge.
            var node = (AstRebuildIndexTaskNode)frameworkItem;
            // Both modes overwrite this node's, including when the source holds the default.
            DatabaseSelectionMode = node.DatabaseSelectionMode;
            ObjectSelectionMode = node.ObjectSelectionMode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both helpers run for every request and receive the requested name with their own;
            // index goes only to the base.
            EmitAttributeXml(propertyName, "DatabaseSelectionMode", DatabaseSelectionMode);
            EmitAttributeXml(propertyName, "ObjectSelectionMode", ObjectSelectionMode);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Enum values come back boxed as object; unknown names are answered by the base.
            switch (propertyName)
            {
                case "DatabaseSelectionMode":
                    return DatabaseSelectionMode;
                case "ObjectSelectionMode":
                    return ObjectSelectionMode;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference so comma state carries from the base into
            // both appends.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The enum's zero value is passed as the default for each mode.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ObjectSelectionMode", ObjectSelectionMode, default(MaintenancePlanObjectSelectionMode));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstRebuildIndexTaskNode;
            // A null or other-typed value fails the as-cast and returns false before the base
            // runs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // object.Equals boxes each enum and compares by value; both modes and the base must
            // match.
            return Equals(DatabaseSelectionMode, node.DatabaseSelectionMode)
                && Equals(ObjectSelectionMode, node.ObjectSelectionMode);
        }
    }
}
