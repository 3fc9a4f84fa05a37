/*
 * Models a maintenance cleanup task with seven plain settings, one connection reference and one
 * child resource. ParseAttribute stores the plain values directly. ConnectionName is only recorded
 * as an unbound reference under "Connection", and BindReference later resolves it through a symbol
 * table. ParseChild accepts either a FileInput or a MaintenanceCleanupFolderTaskResource element,
 * and CreateFileResourceItem builds the matching node type for the single FileResource slot. The
 * settings are written back out as Biml attributes and a child fragment, as XML and as JSON. For
 * copies, DuplicateInto maps the reference and child through duplicateMapping, while MergeFrom
 * keeps the source's Connection object as it is and merges the child.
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
    public partial class AstMaintenanceCleanupTaskNode : AstTaskNode
    {
        /// <summary>
        /// Every backing field is paired with an int counter, and both go by ref to SetValue,
        /// SetReference or SetChild in the matching setter.
        /// </summary>
        private bool _ageBased;
        private int _ageBasedSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private bool _deleteFromAllBricks;
        private int _deleteFromAllBricksSetCount;
        private AstTaskResourceNode _fileResource;
        private int _fileResourceSetCount;
        private MaintenanceCleanupTaskFileType _fileTypeSelected;
        private int _fileTypeSelectedSetCount;
        /// <summary>
        /// The field starts at Week, and Week is also the default passed to EmitAttribute and
        /// AppendJsonValue for this property, so the starting value and the serializers' default
        /// agree. Every other value field starts at its type's default, which matches the defaults
        /// those calls use.
        /// </summary>
        private TimeUnit _olderThanTimeUnitType = TimeUnit.Week;
        private int _olderThanTimeUnitTypeSetCount;
        private int _olderThanTimeUnits;
        private int _olderThanTimeUnitsSetCount;
        private int _serverVersion;
        private int _serverVersionSetCount;

        public AstMaintenanceCleanupTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("AgeBased", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AgeBased
        {
            get { return _ageBased; }
            set { SetValue(ref _ageBased, value, "AgeBased", ref _ageBasedSetCount); }
        }

        /// <summary>
        /// The markup attribute is ConnectionName while the property is Connection. Parsing and
        /// binding use the property name, and Biml output uses the attribute name.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                // OnConnectionChanged runs after every assignment, including null from ForceNull
                // and assignments made by binding, duplication and merging. It is a partial method
                // with no body here, so unless another part of the class implements it, the call
                // does nothing.
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("DeleteFromAllBricks", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DeleteFromAllBricks
        {
            get { return _deleteFromAllBricks; }
            set { SetValue(ref _deleteFromAllBricks, value, "DeleteFromAllBricks", ref _deleteFromAllBricksSetCount); }
        }

        /// <summary>
        /// Two element names map to this single property, each naming its own concrete subtype
        /// through SubtypeOverride, while the property is typed as the shared base
        /// AstTaskResourceNode.
        /// </summary>
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        public AstTaskResourceNode FileResource
        {
            get { return _fileResource; }
            set { SetChild(ref _fileResource, value, "FileResource", ref _fileResourceSetCount); }
        }

        [AstXNameBinding("FileTypeSelected", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MaintenanceCleanupTaskFileType FileTypeSelected
        {
            get { return _fileTypeSelected; }
            set { SetValue(ref _fileTypeSelected, value, "FileTypeSelected", ref _fileTypeSelectedSetCount); }
        }

        [AstXNameBinding("OlderThanTimeUnitType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TimeUnit OlderThanTimeUnitType
        {
            get { return _olderThanTimeUnitType; }
            set { SetValue(ref _olderThanTimeUnitType, value, "OlderThanTimeUnitType", ref _olderThanTimeUnitTypeSetCount); }
        }

        [AstXNameBinding("OlderThanTimeUnits", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int OlderThanTimeUnits
        {
            get { return _olderThanTimeUnits; }
            set { SetValue(ref _olderThanTimeUnits, value, "OlderThanTimeUnits", ref _olderThanTimeUnitsSetCount); }
        }

        [AstXNameBinding("ServerVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ServerVersion
        {
            get { return _serverVersion; }
            set { SetValue(ref _serverVersion, value, "ServerVersion", ref _serverVersionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMaintenanceCleanupTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MaintenanceCleanupTask";
        }

        /// <summary>
        /// Each match returns at once, and unknown names go to the base class. Only ConnectionName
        /// stores no value here: it is handed to AddUnboundReference under "Connection" so that
        /// BindReference can resolve it later.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "AgeBased")
            {
                ParseAttributeValue<bool>(attribute, "AgeBased", value => AgeBased = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "DeleteFromAllBricks")
            {
                ParseAttributeValue<bool>(attribute, "DeleteFromAllBricks", value => DeleteFromAllBricks = value);
                return;
            }

            if (attribute.Name == "FileTypeSelected")
            {
                ParseAttributeValue<MaintenanceCleanupTaskFileType>(attribute, "FileTypeSelected", value => FileTypeSelected = value);
                return;
            }

            if (attribute.Name == "OlderThanTimeUnitType")
            {
                ParseAttributeValue<TimeUnit>(attribute, "OlderThanTimeUnitType", value => OlderThanTimeUnitType = value);
                return;
            }

            if (attribute.Name == "OlderThanTimeUnits")
            {
                ParseAttributeValue<int>(attribute, "OlderThanTimeUnits", value => OlderThanTimeUnits = value);
                return;
            }

            if (attribute.Name == "ServerVersion")
            {
                ParseAttributeValue<int>(attribute, "ServerVersion", value => ServerVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Only "Connection" is handled here. If LookupReference finds nothing, control falls
        /// through to the base class instead of returning false, so the base decides what happens
        /// to an unresolved name. True is returned only after Connection is set.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Connection is cleared for the matching name, but base.ForceNull still runs for every
            // name, this one included.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Both element names lead to the same FileResource property through ParseSingleton,
            // with CreateFileResourceItem as the factory. Other children go to the base class.
            if (IsElement(child, "FileInput", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context))
            {
                FileResource = ParseSingleton<AstTaskResourceNode>(child, "FileResource", context, CreateFileResourceItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// The new node takes this task as its parent. Any name other than the two listed gives
        /// null.
        /// </summary>
        private AstTaskResourceNode CreateFileResourceItem(string elementName)
        {
            switch (elementName)
            {
                case "FileInput":
                    return new AstFileResourceNode(this);
                case "MaintenanceCleanupFolderTaskResource":
                    return new AstMaintenanceCleanupFolderTaskResourceNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The connection is written through EmitReferenceAttribute under ConnectionName, not as a
        /// plain value. OlderThanTimeUnitType uses Week as its default, and the other values use
        /// their type's default.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "AgeBased", AgeBased, default(bool));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "DeleteFromAllBricks", DeleteFromAllBricks, default(bool));
            EmitAttribute(builder, "FileTypeSelected", FileTypeSelected, default(MaintenanceCleanupTaskFileType));
            EmitAttribute(builder, "OlderThanTimeUnitType", OlderThanTimeUnitType, TimeUnit.Week);
            EmitAttribute(builder, "OlderThanTimeUnits", OlderThanTimeUnits, default(int));
            EmitAttribute(builder, "ServerVersion", ServerVersion, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitChild is placed before the || so that it still runs when the base class has
            // already written children. With the operands swapped, a true result from the base
            // would short-circuit and FileResource would never be written.
            hasChildren = EmitChild(builder, indentCount, FileResource) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // This matches GetBimlChildFragment: a non-null FileResource counts as a child,
            // whatever the base reports.
            return FileResource != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Only the child resource is added to the base list. Connection is a reference, not a
            // defined node, so it is left out.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (FileResource != null)
            {
                list.Add(FileResource);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping is carried over. Settings, reference and child are filled in by
            // DuplicateInto.
            return new AstMaintenanceCleanupTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so it has already touched a wrong-typed
            // target when the ArgumentException is thrown. Connection goes through
            // DuplicateReference and FileResource through DuplicateChild, both with
            // duplicateMapping, while the plain values are copied as they are.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMaintenanceCleanupTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.AgeBased = AgeBased;
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.DeleteFromAllBricks = DeleteFromAllBricks;
            result.FileResource = DuplicateChild(FileResource, duplicateMapping);
            result.FileTypeSelected = FileTypeSelected;
            result.OlderThanTimeUnitType = OlderThanTimeUnitType;
            result.OlderThanTimeUnits = OlderThanTimeUnits;
            result.ServerVersion = ServerVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The cast throws on a source of another type. Unlike in DuplicateInto, Connection
            // takes the source's object directly with no mapping, and FileResource is combined
            // with the current child through MergeChild. All plain values are overwritten.
            var node = (AstMaintenanceCleanupTaskNode)frameworkItem;
            AgeBased = node.AgeBased;
            Connection = node.Connection;
            DeleteFromAllBricks = node.DeleteFromAllBricks;
            FileResource = MergeChild(FileResource, node.FileResource, unboundReferences, mergeBoundXObjects);
            FileTypeSelected = node.FileTypeSelected;
            OlderThanTimeUnitType = node.OlderThanTimeUnitType;
            OlderThanTimeUnits = node.OlderThanTimeUnits;
            ServerVersion = node.ServerVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The reference goes through EmitReferenceXml with both its property name and its
            // attribute name, and the child resource is emitted last, through EmitChildXml.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "AgeBased", AgeBased);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "DeleteFromAllBricks", DeleteFromAllBricks);
            EmitAttributeXml(propertyName, "FileTypeSelected", FileTypeSelected);
            EmitAttributeXml(propertyName, "OlderThanTimeUnitType", OlderThanTimeUnitType);
            EmitAttributeXml(propertyName, "OlderThanTimeUnits", OlderThanTimeUnits);
            EmitAttributeXml(propertyName, "ServerVersion", ServerVersion);
            EmitChildXml(propertyName, "FileResource", FileResource);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Keys are property names, so "Connection" and "FileResource" work here, but
            // "ConnectionName" falls to the base class.
            switch (propertyName)
            {
                case "AgeBased":
                    return AgeBased;
                case "Connection":
                    return Connection;
                case "DeleteFromAllBricks":
                    return DeleteFromAllBricks;
                case "FileResource":
                    return FileResource;
                case "FileTypeSelected":
                    return FileTypeSelected;
                case "OlderThanTimeUnitType":
                    return OlderThanTimeUnitType;
                case "OlderThanTimeUnits":
                    return OlderThanTimeUnits;
                case "ServerVersion":
                    return ServerVersion;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Connection goes through AppendJsonReference, which takes includeNullValues but not
            // includeDefaultValues. FileResource goes through AppendJsonChild with every flag, and
            // includeLeadingComma carries the comma state from call to call.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AgeBased", AgeBased, default(bool));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DeleteFromAllBricks", DeleteFromAllBricks, default(bool));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FileResource", FileResource);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileTypeSelected", FileTypeSelected, default(MaintenanceCleanupTaskFileType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OlderThanTimeUnitType", OlderThanTimeUnitType, TimeUnit.Week);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OlderThanTimeUnits", OlderThanTimeUnits, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ServerVersion", ServerVersion, default(int));
        }

        public override bool StructureEquals(object value)
        {
            // A null or differently typed value returns false before the base comparison.
            var node = value as AstMaintenanceCleanupTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The reference is compared through ReferenceStructureEquals and the child through
            // ChildStructureEquals, with plain Equals for the rest. Because of &&, comparison
            // stops at the first mismatch.
            return Equals(AgeBased, node.AgeBased)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DeleteFromAllBricks, node.DeleteFromAllBricks)
                && ChildStructureEquals(FileResource, node.FileResource)
                && Equals(FileTypeSelected, node.FileTypeSelected)
                && Equals(OlderThanTimeUnitType, node.OlderThanTimeUnitType)
                && Equals(OlderThanTimeUnits, node.OlderThanTimeUnits)
                && Equals(ServerVersion, node.ServerVersion);
        }
    }
}
