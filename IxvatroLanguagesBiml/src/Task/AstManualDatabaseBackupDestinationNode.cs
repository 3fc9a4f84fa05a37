/*
 * Holds the manually chosen destinations for a database backup: one enum setting named
 * ExistingBackupsAction plus an owned, ordered collection of destination item nodes. The
 * collection is created once in the constructor and exposed without a setter, so parsing,
 * duplication and merging all fill that same instance instead of replacing it. Parsing reads the
 * items from a Destinations wrapper, and each Destination child becomes an item node parented to
 * this node. Biml output, JSON, duplication, merging and structural comparison walk the same
 * collection after the base step and after the enum.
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
    public partial class AstManualDatabaseBackupDestinationNode : AstNode
    {
        /// <summary>
        /// Left at the enum's default value, which is also the default passed to EmitAttribute and
        /// AppendJsonValue.
        /// </summary>
        private BackupDatabaseTaskBackupFilesExist _existingBackupsAction;
        /// <summary>
        /// Passed by reference to SetValue on every write of ExistingBackupsAction; nothing else in
        /// this class reads it.
        /// </summary>
        private int _existingBackupsActionSetCount;
        /// <summary>
        /// Assigned in the constructor and never reassigned in this class, so code that holds the
        /// collection keeps seeing its current contents.
        /// </summary>
        private VulcanCollection<AstManualDatabaseBackupDestinationItemNode> _destinations;

        public AstManualDatabaseBackupDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name given here is the one also used by the parse wrapper, EmitCollection,
            // GetPropertyValue and the JSON output.
            _destinations = CreateCollection<AstManualDatabaseBackupDestinationItemNode>("Destinations");
        }

        [AstXNameBinding("ExistingBackupsAction", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BackupDatabaseTaskBackupFilesExist ExistingBackupsAction
        {
            get { return _existingBackupsAction; }
            set { SetValue(ref _existingBackupsAction, value, "ExistingBackupsAction", ref _existingBackupsActionSetCount); }
        }

        [AstXNameBinding("Destination", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstManualDatabaseBackupDestinationItemNode> Destinations
        {
            get { return _destinations; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstManualDatabaseBackupDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ManualDatabaseBackupDestination";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Matches only an unqualified attribute, because the string converts to an XName with
            // no namespace; every other attribute goes to the base parser.
            if (attribute.Name == "ExistingBackupsAction")
            {
                ParseAttributeValue<BackupDatabaseTaskBackupFilesExist>(attribute, "ExistingBackupsAction", value => ExistingBackupsAction = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only the Destinations wrapper is handled here. A bare Destination element placed
            // directly under this node does not match and is passed to the base parser.
            if (IsElement(child, "Destinations", context))
            {
                // The factory builds an item node parented to this node for a Destination element
                // and returns null for any other name, leaving ParseCollection to deal with the
                // unexpected element.
                ParseCollection<AstManualDatabaseBackupDestinationItemNode>(child, Destinations, context, elementName => elementName == "Destination" ? new AstManualDatabaseBackupDestinationItemNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written after the base attributes, with the enum's default value passed as this
            // property's default.
            EmitAttribute(builder, "ExistingBackupsAction", ExistingBackupsAction, default(BackupDatabaseTaskBackupFilesExist));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of the ||, so it runs even when the base has already
            // written children. With the operands swapped, the destinations would be skipped
            // whenever the base wrote something. The result is true if either step wrote a child.
            hasChildren = EmitCollection(builder, indentCount, "Destinations", Destinations) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Count is checked first, so the base check is skipped as soon as one destination
            // exists.
            return Destinations.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Items are appended after the base's nodes, in collection order; a null collection
            // adds nothing.
            if (_destinations != null)
            {
                foreach (AstManualDatabaseBackupDestinationItemNode item in _destinations)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the two XmlMapping names are copied. The new node has its own empty
            // Destinations collection from its constructor, and DuplicateInto fills it.
            return new AstManualDatabaseBackupDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy has already run on the target when this type check throws.
            var result = targetItem as AstManualDatabaseBackupDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The enum is copied before the collection, through the target's setter.
            result.ExistingBackupsAction = ExistingBackupsAction;
            // Destinations are copied into the target's existing collection through
            // DuplicateCollection, using the same duplicateMapping as the rest of the duplication.
            DuplicateCollection(Destinations, result.Destinations, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException after the
            // base merge has already run.
            var node = (AstManualDatabaseBackupDestinationNode)frameworkItem;
            ExistingBackupsAction = node.ExistingBackupsAction;
            // Because Destinations has no setter, the source items are merged into the existing
            // collection instead of replacing it.
            MergeCollection(Destinations, node.Destinations, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The helper receives both the requested property name and this class's own property
            // name.
            EmitAttributeXml(propertyName, "ExistingBackupsAction", ExistingBackupsAction);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ExistingBackupsAction":
                    return ExistingBackupsAction;
                case "Destinations":
                    // Returns the live collection itself, so a caller that changes it changes this
                    // node.
                    return Destinations;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ExistingBackupsAction", ExistingBackupsAction, default(BackupDatabaseTaskBackupFilesExist));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Destinations", Destinations);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstManualDatabaseBackupDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && stops at the first difference, so the collection is compared only when both
            // enum values match.
            return Equals(ExistingBackupsAction, node.ExistingBackupsAction)
                && CollectionStructureEquals(Destinations, node.Destinations);
        }
    }
}
