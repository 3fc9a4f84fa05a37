/*
 * Models a transfer-database task node: an action, a source and a destination connection
 * reference, source and destination database names, three flags, and two collections of database
 * file entries. Plain values are read from attributes straight into the setters. The two
 * connections are only recorded as unbound references while parsing and are assigned later in
 * BindReference, after a symbol-table lookup. Both file collections hold the same item type and
 * item element name, so only the wrapper element chosen in ParseChild decides which collection an
 * entry goes into. The remaining overrides repeat one pattern: delegate to the base, then handle
 * every property in a fixed order for output, copying, merging and comparison.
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
    public partial class AstTransferDatabaseTaskNode : AstTaskNode
    {
        /// <summary>
        /// Starts at the enum's default value, which is also the default passed for Action in the
        /// Biml and JSON output.
        /// </summary>
        private TransferDatabaseTaskAction _action;
        private int _actionSetCount;
        /// <summary>
        /// Holds the connection that was resolved for the DestinationConnectionName attribute. It
        /// stays null until BindReference, MergeFrom or DuplicateInto assigns it, or until someone
        /// sets it directly.
        /// </summary>
        private AstConnectionBaseNode _destinationConnection;
        private int _destinationConnectionSetCount;
        private string _destinationDatabaseName;
        private int _destinationDatabaseNameSetCount;
        private bool _destinationOverwrite;
        private int _destinationOverwriteSetCount;
        private bool _reattachSourceDatabase;
        private int _reattachSourceDatabaseSetCount;
        private AstConnectionBaseNode _sourceConnection;
        private int _sourceConnectionSetCount;
        private string _sourceDatabaseName;
        private int _sourceDatabaseNameSetCount;
        /// <summary>
        /// This is the only field here that starts at true. The same true is passed as the default
        /// for TakeDatabaseOffline in GetBimlAttributeFragment and GetJson, so those two places
        /// must change together with this initializer.
        /// </summary>
        private bool _takeDatabaseOffline = true;
        private int _takeDatabaseOfflineSetCount;
        /// <summary>
        /// Two collections with the same element type. Their names, SourceDatabaseFiles and
        /// DestinationDatabaseFiles, are also the wrapper element names and the GetPropertyValue
        /// keys.
        /// </summary>
        private VulcanCollection<AstTransferDatabaseFileNode> _sourceDatabaseFiles;
        private VulcanCollection<AstTransferDatabaseFileNode> _destinationDatabaseFiles;

        public AstTransferDatabaseTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Both collections are created here and have no setters, so the properties return the
            // same collection objects for the node's whole life.
            _sourceDatabaseFiles = CreateCollection<AstTransferDatabaseFileNode>("SourceDatabaseFiles");
            _destinationDatabaseFiles = CreateCollection<AstTransferDatabaseFileNode>("DestinationDatabaseFiles");
        }

        [AstXNameBinding("Action", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TransferDatabaseTaskAction Action
        {
            get { return _action; }
            set { SetValue(ref _action, value, "Action", ref _actionSetCount); }
        }

        /// <summary>
        /// The XML attribute is DestinationConnectionName, but the property is
        /// DestinationConnection. ParseAttribute, BindReference, ForceNull and GetPropertyValue all
        /// key on the property name.
        /// </summary>
        [AstXNameBinding("DestinationConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode DestinationConnection
        {
            get { return _destinationConnection; }
            // Every assignment path, including binding, merging, duplication and ForceNull, goes
            // through SetReference and then calls OnDestinationConnectionChanged.
            set
            {
                SetReference(ref _destinationConnection, value, "DestinationConnection", ref _destinationConnectionSetCount);
                OnDestinationConnectionChanged();
            }
        }

        partial void OnDestinationConnectionChanged();

        [AstXNameBinding("DestinationDatabaseName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DestinationDatabaseName
        {
            get { return _destinationDatabaseName; }
            set { SetValue(ref _destinationDatabaseName, value, "DestinationDatabaseName", ref _destinationDatabaseNameSetCount); }
        }

        [AstXNameBinding("DestinationOverwrite", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DestinationOverwrite
        {
            get { return _destinationOverwrite; }
            set { SetValue(ref _destinationOverwrite, value, "DestinationOverwrite", ref _destinationOverwriteSetCount); }
        }

        [AstXNameBinding("ReattachSourceDatabase", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ReattachSourceDatabase
        {
            get { return _reattachSourceDatabase; }
            set { SetValue(ref _reattachSourceDatabase, value, "ReattachSourceDatabase", ref _reattachSourceDatabaseSetCount); }
        }

        [AstXNameBinding("SourceConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode SourceConnection
        {
            get { return _sourceConnection; }
            set
            {
                SetReference(ref _sourceConnection, value, "SourceConnection", ref _sourceConnectionSetCount);
                OnSourceConnectionChanged();
            }
        }

        partial void OnSourceConnectionChanged();

        [AstXNameBinding("SourceDatabaseName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SourceDatabaseName
        {
            get { return _sourceDatabaseName; }
            set { SetValue(ref _sourceDatabaseName, value, "SourceDatabaseName", ref _sourceDatabaseNameSetCount); }
        }

        [AstXNameBinding("TakeDatabaseOffline", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool TakeDatabaseOffline
        {
            get { return _takeDatabaseOffline; }
            set { SetValue(ref _takeDatabaseOffline, value, "TakeDatabaseOffline", ref _takeDatabaseOfflineSetCount); }
        }

        /// <summary>
        /// The source and destination collections carry the same binding name,
        /// "TransferDatabaseFile", so the item element alone cannot tell them apart. ParseChild
        /// separates them by the enclosing wrapper element.
        /// </summary>
        [AstXNameBinding("TransferDatabaseFile", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTransferDatabaseFileNode> SourceDatabaseFiles
        {
            get { return _sourceDatabaseFiles; }
        }

        [AstXNameBinding("TransferDatabaseFile", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTransferDatabaseFileNode> DestinationDatabaseFiles
        {
            get { return _destinationDatabaseFiles; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTransferDatabaseTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "TransferDatabaseTask";
        }

        /// <summary>
        /// Attributes that hold values are converted to their declared type by ParseAttributeValue.
        /// The two connection-name attributes are only recorded, and any other attribute goes to
        /// the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Action")
            {
                ParseAttributeValue<TransferDatabaseTaskAction>(attribute, "Action", value => Action = value);
                return;
            }

            if (attribute.Name == "DestinationConnectionName")
            {
                // The connection is not resolved here. The attribute is registered as an unbound
                // reference under the property name "DestinationConnection", which is the name
                // BindReference checks for when it resolves it.
                AddUnboundReference("DestinationConnection", attribute, context);
                return;
            }

            if (attribute.Name == "DestinationDatabaseName")
            {
                ParseAttributeValue<string>(attribute, "DestinationDatabaseName", value => DestinationDatabaseName = value);
                return;
            }

            if (attribute.Name == "DestinationOverwrite")
            {
                ParseAttributeValue<bool>(attribute, "DestinationOverwrite", value => DestinationOverwrite = value);
                return;
            }

            if (attribute.Name == "ReattachSourceDatabase")
            {
                ParseAttributeValue<bool>(attribute, "ReattachSourceDatabase", value => ReattachSourceDatabase = value);
                return;
            }

            if (attribute.Name == "SourceConnectionName")
            {
                AddUnboundReference("SourceConnection", attribute, context);
                return;
            }

            if (attribute.Name == "SourceDatabaseName")
            {
                ParseAttributeValue<string>(attribute, "SourceDatabaseName", value => SourceDatabaseName = value);
                return;
            }

            if (attribute.Name == "TakeDatabaseOffline")
            {
                ParseAttributeValue<bool>(attribute, "TakeDatabaseOffline", value => TakeDatabaseOffline = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// A &lt;SourceDatabaseFiles&gt; wrapper fills SourceDatabaseFiles, and a
        /// &lt;DestinationDatabaseFiles&gt; wrapper fills DestinationDatabaseFiles. Any other child
        /// goes to the base.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "SourceDatabaseFiles", context))
            {
                // The factory builds a new file node parented to this task only for a child named
                // TransferDatabaseFile. For any other child name it returns null and creates no
                // node.
                ParseCollection<AstTransferDatabaseFileNode>(child, SourceDatabaseFiles, context, elementName => elementName == "TransferDatabaseFile" ? new AstTransferDatabaseFileNode(this) : null);
                return;
            }

            if (IsElement(child, "DestinationDatabaseFiles", context))
            {
                ParseCollection<AstTransferDatabaseFileNode>(child, DestinationDatabaseFiles, context, elementName => elementName == "TransferDatabaseFile" ? new AstTransferDatabaseFileNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Looks the name up as an AstConnectionBaseNode, assigns it through the setter and returns
        /// true. If the lookup gives null, no branch here returns. For example, a missing
        /// "DestinationConnection" also fails the SourceConnection check and reaches
        /// base.BindReference, whose result is returned.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "DestinationConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    DestinationConnection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "SourceConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    SourceConnection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// The two checks are separate ifs rather than an else chain, and base.ForceNull runs every
        /// time, including after a connection has been cleared.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "DestinationConnection")
            {
                DestinationConnection = null;
            }

            if (propertyName == "SourceConnection")
            {
                SourceConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Order of output: base attributes, then this node's attributes alphabetically. The
        /// defaults passed are the enum default, null for strings, false for two of the flags, and
        /// true for TakeDatabaseOffline, each matching its field's starting value.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Action", Action, default(TransferDatabaseTaskAction));
            // Reference attributes are written with the Name-suffixed attribute name that
            // ParseAttribute reads back.
            EmitReferenceAttribute(builder, "DestinationConnectionName", DestinationConnection);
            EmitAttribute(builder, "DestinationDatabaseName", DestinationDatabaseName, null);
            EmitAttribute(builder, "DestinationOverwrite", DestinationOverwrite, default(bool));
            EmitAttribute(builder, "ReattachSourceDatabase", ReattachSourceDatabase, default(bool));
            EmitReferenceAttribute(builder, "SourceConnectionName", SourceConnection);
            EmitAttribute(builder, "SourceDatabaseName", SourceDatabaseName, null);
            EmitAttribute(builder, "TakeDatabaseOffline", TakeDatabaseOffline, true);
        }

        /// <summary>
        /// Each EmitCollection call sits on the left of ||, so it always runs. With hasChildren on
        /// the left, a true value from the base would skip writing the file collections.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "SourceDatabaseFiles", SourceDatabaseFiles) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "DestinationDatabaseFiles", DestinationDatabaseFiles) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// True when either file collection has at least one entry, or when the base reports
        /// children; an empty collection does not count.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return SourceDatabaseFiles.Count > 0 || DestinationDatabaseFiles.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Returns the base list followed by the source file nodes and then the destination file
        /// nodes, in their collection order. The connection references are not included.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_sourceDatabaseFiles != null)
            {
                foreach (AstTransferDatabaseFileNode item in _sourceDatabaseFiles)
                {
                    list.Add(item);
                }
            }
            if (_destinationDatabaseFiles != null)
            {
                foreach (AstTransferDatabaseFileNode item in _destinationDatabaseFiles)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates a bare task node that keeps only the XML mapping names. Its constructor
            // supplies two empty file collections, which DuplicateInto then fills.
            return new AstTransferDatabaseTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first. An ArgumentException is thrown for a null target or a
            // target that is not a transfer-database task.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTransferDatabaseTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Action = Action;
            // The connection references go through DuplicateReference with duplicateMapping, while
            // Action, the names and the flags are copied as they are.
            result.DestinationConnection = DuplicateReference(DestinationConnection, duplicateMapping);
            result.DestinationDatabaseName = DestinationDatabaseName;
            result.DestinationOverwrite = DestinationOverwrite;
            result.ReattachSourceDatabase = ReattachSourceDatabase;
            result.SourceConnection = DuplicateReference(SourceConnection, duplicateMapping);
            result.SourceDatabaseName = SourceDatabaseName;
            result.TakeDatabaseOffline = TakeDatabaseOffline;
            // Each collection is duplicated into the target's existing collection, because the
            // target's collections have no setters to replace.
            DuplicateCollection(SourceDatabaseFiles, result.SourceDatabaseFiles, duplicateMapping);
            DuplicateCollection(DestinationDatabaseFiles, result.DestinationDatabaseFiles, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a different node type raises InvalidCastException.
            var node = (AstTransferDatabaseTaskNode)frameworkItem;
            Action = node.Action;
            // Connections are assigned directly, so after the merge this node refers to the same
            // connection objects as the source node.
            DestinationConnection = node.DestinationConnection;
            DestinationDatabaseName = node.DestinationDatabaseName;
            DestinationOverwrite = node.DestinationOverwrite;
            ReattachSourceDatabase = node.ReattachSourceDatabase;
            SourceConnection = node.SourceConnection;
            SourceDatabaseName = node.SourceDatabaseName;
            TakeDatabaseOffline = node.TakeDatabaseOffline;
            // Unlike the references, the file collections go through MergeCollection, which
            // receives unboundReferences and mergeBoundXObjects.
            MergeCollection(SourceDatabaseFiles, node.SourceDatabaseFiles, unboundReferences, mergeBoundXObjects);
            MergeCollection(DestinationDatabaseFiles, node.DestinationDatabaseFiles, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Every helper gets the requested propertyName. The reference helpers also get the XML
            // attribute name, because it differs from the property name.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Action", Action);
            EmitReferenceXml(propertyName, "DestinationConnection", "DestinationConnectionName", DestinationConnection);
            EmitAttributeXml(propertyName, "DestinationDatabaseName", DestinationDatabaseName);
            EmitAttributeXml(propertyName, "DestinationOverwrite", DestinationOverwrite);
            EmitAttributeXml(propertyName, "ReattachSourceDatabase", ReattachSourceDatabase);
            EmitReferenceXml(propertyName, "SourceConnection", "SourceConnectionName", SourceConnection);
            EmitAttributeXml(propertyName, "SourceDatabaseName", SourceDatabaseName);
            EmitAttributeXml(propertyName, "TakeDatabaseOffline", TakeDatabaseOffline);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The keys are property names, not XML names: "DestinationConnection" is accepted, not
            // "DestinationConnectionName". The collection cases return the node's own collection
            // objects.
            switch (propertyName)
            {
                case "Action":
                    return Action;
                case "DestinationConnection":
                    return DestinationConnection;
                case "DestinationDatabaseName":
                    return DestinationDatabaseName;
                case "DestinationOverwrite":
                    return DestinationOverwrite;
                case "ReattachSourceDatabase":
                    return ReattachSourceDatabase;
                case "SourceConnection":
                    return SourceConnection;
                case "SourceDatabaseName":
                    return SourceDatabaseName;
                case "TakeDatabaseOffline":
                    return TakeDatabaseOffline;
                case "SourceDatabaseFiles":
                    return SourceDatabaseFiles;
                case "DestinationDatabaseFiles":
                    return DestinationDatabaseFiles;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The JSON defaults match the Biml defaults, including true for TakeDatabaseOffline.
            // The reference appends take includeNullValues but no default value and no
            // includeDefaultValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Action", Action, default(TransferDatabaseTaskAction));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "DestinationConnection", DestinationConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DestinationDatabaseName", DestinationDatabaseName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DestinationOverwrite", DestinationOverwrite, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReattachSourceDatabase", ReattachSourceDatabase, default(bool));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "SourceConnection", SourceConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceDatabaseName", SourceDatabaseName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TakeDatabaseOffline", TakeDatabaseOffline, true);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "SourceDatabaseFiles", SourceDatabaseFiles);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "DestinationDatabaseFiles", DestinationDatabaseFiles);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or another type before the base is asked. After that the base
            // must agree too.
            var node = value as AstTransferDatabaseTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Values use Equals, connections use ReferenceStructureEquals and the file collections
            // use CollectionStructureEquals. The source and destination collections are compared
            // separately, so matching entries placed in the other collection do not count as
            // equal.
            return Equals(Action, node.Action)
                && ReferenceStructureEquals(DestinationConnection, node.DestinationConnection)
                && Equals(DestinationDatabaseName, node.DestinationDatabaseName)
                && Equals(DestinationOverwrite, node.DestinationOverwrite)
                && Equals(ReattachSourceDatabase, node.ReattachSourceDatabase)
                && ReferenceStructureEquals(SourceConnection, node.SourceConnection)
                && Equals(SourceDatabaseName, node.SourceDatabaseName)
                && Equals(TakeDatabaseOffline, node.TakeDatabaseOffline)
                && CollectionStructureEquals(SourceDatabaseFiles, node.SourceDatabaseFiles)
                && CollectionStructureEquals(DestinationDatabaseFiles, node.DestinationDatabaseFiles);
        }
    }
}
