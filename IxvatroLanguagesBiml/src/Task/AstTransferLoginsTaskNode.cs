/*
 * Keeps the settings of a transfer-logins task in a Biml tree: CopySids, LoginsToTransfer,
 * IfObjectExists, two connections and the Databases and Logins name lists. During parsing the two
 * connection names are only recorded as unbound references. BindReference resolves them later
 * through the symbol table and assigns them through setters that fire partial change hooks. The
 * two lists are fixed instances that parsing, duplication and merging fill in place. Every
 * serializer, copier and comparison names the properties in the same order with the same strings,
 * so a change has to be made in each of them.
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
    public partial class AstTransferLoginsTaskNode : AstTaskNode
    {
        /// <summary>
        /// Backing field for CopySids; false unless an attribute or a caller sets it, and false is
        /// also the default GetBimlAttributeFragment and GetJson pass for it.
        /// </summary>
        private bool _copySids;
        /// <summary>
        /// Handed by ref to SetValue along with _copySids; every settable property pairs its field
        /// with a counter like this one, while the two lists have none because they have no
        /// setters.
        /// </summary>
        private int _copySidsSetCount;
        private AstConnectionBaseNode _destinationConnection;
        private int _destinationConnectionSetCount;
        /// <summary>
        /// Not initialised, so it starts at the enum's zero value, which is what
        /// default(TransferLoginsTaskLoginsToTransfer) gives in GetBimlAttributeFragment and
        /// GetJson.
        /// </summary>
        private TransferLoginsTaskLoginsToTransfer _loginsToTransfer;
        private int _loginsToTransferSetCount;
        private AstConnectionBaseNode _sourceConnection;
        private int _sourceConnectionSetCount;
        /// <summary>
        /// Starts at Fail, the same default used for this property in the Biml and JSON output.
        /// </summary>
        private TransferTaskObjectExistsOption _ifObjectExists = TransferTaskObjectExistsOption.Fail;
        private int _ifObjectExistsSetCount;
        /// <summary>
        /// Both lists are created once in the constructor; with no setters, they live as long as
        /// the node and are only changed in place.
        /// </summary>
        private List<string> _databases;
        private List<string> _logins;

        public AstTransferLoginsTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _databases = new List<string>();
            _logins = new List<string>();
        }

        [AstXNameBinding("CopySids", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopySids
        {
            get { return _copySids; }
            set { SetValue(ref _copySids, value, "CopySids", ref _copySidsSetCount); }
        }

        [AstXNameBinding("DestinationConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode DestinationConnection
        {
            get { return _destinationConnection; }
            set
            {
                // The value is assigned through SetReference, and the hook runs after it on every
                // set, including the null set made by ForceNull.
                SetReference(ref _destinationConnection, value, "DestinationConnection", ref _destinationConnectionSetCount);
                OnDestinationConnectionChanged();
            }
        }

        /// <summary>
        /// Optional partial hook: if no part of this partial class gives it a body, the compiler
        /// drops it together with the call in the setter.
        /// </summary>
        partial void OnDestinationConnectionChanged();

        [AstXNameBinding("LoginsToTransfer", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TransferLoginsTaskLoginsToTransfer LoginsToTransfer
        {
            get { return _loginsToTransfer; }
            set { SetValue(ref _loginsToTransfer, value, "LoginsToTransfer", ref _loginsToTransferSetCount); }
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

        [AstXNameBinding("IfObjectExists", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TransferTaskObjectExistsOption IfObjectExists
        {
            get { return _ifObjectExists; }
            set { SetValue(ref _ifObjectExists, value, "IfObjectExists", ref _ifObjectExistsSetCount); }
        }

        /// <summary>
        /// Binds child items named Databas, the same item name used when Databases is written by
        /// GetBimlChildFragment and EmitValueListXml.
        /// </summary>
        [AstXNameBinding("Databas", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Databases
        {
            get { return _databases; }
        }

        /// <summary>
        /// Read-only property over the live list of login names; GetPropertyValue hands out this
        /// same instance.
        /// </summary>
        [AstXNameBinding("Login", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Logins
        {
            get { return _logins; }
        }

        /// <summary>
        /// Hides the base class's static member with 'new', so the value read depends on the static
        /// type named.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTransferLoginsTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Local element name this node maps to in Biml, a different string from
            // FriendlyTypeNameStatic.
            return "TransferLoginsTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CopySids")
            {
                ParseAttributeValue<bool>(attribute, "CopySids", value => CopySids = value);
                return;
            }

            // The connection is not resolved here; the attribute is stored as an unbound reference
            // under DestinationConnection, the name BindReference tests, so the two strings must
            // stay identical.
            if (attribute.Name == "DestinationConnectionName")
            {
                AddUnboundReference("DestinationConnection", attribute, context);
                return;
            }

            if (attribute.Name == "LoginsToTransfer")
            {
                // The attribute text is converted to the enum and applied through the setter, like
                // the other plain attributes.
                ParseAttributeValue<TransferLoginsTaskLoginsToTransfer>(attribute, "LoginsToTransfer", value => LoginsToTransfer = value);
                return;
            }

            if (attribute.Name == "SourceConnectionName")
            {
                AddUnboundReference("SourceConnection", attribute, context);
                return;
            }

            if (attribute.Name == "IfObjectExists")
            {
                ParseAttributeValue<TransferTaskObjectExistsOption>(attribute, "IfObjectExists", value => IfObjectExists = value);
                return;
            }

            // Any attribute not matched above, including those of the base task, is left to the
            // base class.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Each wrapper element is read into its own list, Databases into Databases and Logins
            // into Logins; an element matching neither goes to the base.
            if (IsElement(child, "Databases", context))
            {
                ParseValueList(child, Databases);
                return;
            }

            if (IsElement(child, "Logins", context))
            {
                ParseValueList(child, Logins);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // When LookupReference returns null, neither branch returns and the call ends at
            // base.BindReference. For example, SourceConnection with a name absent from the symbol
            // table leaves SourceConnection unchanged and defers to the base.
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

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Both tests are plain ifs without a return, so after a connection is nulled through
            // its setter, base.ForceNull still runs for the same name.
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

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written after the base attributes, in the same order as the other emitters; the
            // default passed for each property matches its field's starting value.
            EmitAttribute(builder, "CopySids", CopySids, default(bool));
            EmitReferenceAttribute(builder, "DestinationConnectionName", DestinationConnection);
            EmitAttribute(builder, "LoginsToTransfer", LoginsToTransfer, default(TransferLoginsTaskLoginsToTransfer));
            EmitReferenceAttribute(builder, "SourceConnectionName", SourceConnection);
            EmitAttribute(builder, "IfObjectExists", IfObjectExists, TransferTaskObjectExistsOption.Fail);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call sits left of || so it runs even after the base has written children;
            // the same pattern for Logins lets each list be written regardless of the other.
            hasChildren = EmitValueList(builder, indentCount, "Databases", "Databas", Databases) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "Logins", "Login", Logins) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Consistent with GetBimlChildFragment: with Databases empty and Logins holding one
            // name, this still returns true.
            return Databases.Count > 0 || Logins.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Adds nothing to the base list, since both connections are references and the lists
            // hold plain strings.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty AstTransferLoginsTaskNode that keeps only this node's XmlMapping
            // property and element names; DuplicateInto supplies everything else.
            return new AstTransferLoginsTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target must be an AstTransferLoginsTaskNode, such as one from DuplicateHusk; any
            // other type raises ArgumentException.
            var result = targetItem as AstTransferLoginsTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.CopySids = CopySids;
            // Connections are remapped through DuplicateReference using duplicateMapping; the flag
            // and enum values are copied directly.
            result.DestinationConnection = DuplicateReference(DestinationConnection, duplicateMapping);
            result.LoginsToTransfer = LoginsToTransfer;
            result.SourceConnection = DuplicateReference(SourceConnection, duplicateMapping);
            result.IfObjectExists = IfObjectExists;
            // Each target list is cleared before being refilled, so names already on the target
            // are dropped; the target keeps its own list instances.
            result.Databases.Clear();
            result.Databases.AddRange(Databases);
            result.Logins.Clear();
            result.Logins.AddRange(Logins);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a node of another type throws InvalidCastException. Connections
            // are taken over as the same objects without remapping, and both lists end up equal to
            // the source's: merging Logins ['b'] into ['a','c'] leaves ['b'].
            var node = (AstTransferLoginsTaskNode)frameworkItem;
            CopySids = node.CopySids;
            DestinationConnection = node.DestinationConnection;
            LoginsToTransfer = node.LoginsToTransfer;
            SourceConnection = node.SourceConnection;
            IfObjectExists = node.IfObjectExists;
            Databases.Clear();
            Databases.AddRange(node.Databases);
            Logins.Clear();
            Logins.AddRange(node.Logins);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The requested propertyName is given to every emitter along with the name each one
            // handles; the two list emitters also take the wrapper and item element names.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "CopySids", CopySids);
            EmitReferenceXml(propertyName, "DestinationConnection", "DestinationConnectionName", DestinationConnection);
            EmitAttributeXml(propertyName, "LoginsToTransfer", LoginsToTransfer);
            EmitReferenceXml(propertyName, "SourceConnection", "SourceConnectionName", SourceConnection);
            EmitAttributeXml(propertyName, "IfObjectExists", IfObjectExists);
            EmitValueListXml(propertyName, "Databases", "Databas", Databases);
            EmitValueListXml(propertyName, "Logins", "Login", Logins);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Unknown names go to the base; the two lists are returned as the live instances, so
            // changes to them change this node.
            switch (propertyName)
            {
                case "CopySids":
                    return CopySids;
                case "DestinationConnection":
                    return DestinationConnection;
                case "LoginsToTransfer":
                    return LoginsToTransfer;
                case "SourceConnection":
                    return SourceConnection;
                case "IfObjectExists":
                    return IfObjectExists;
                case "Databases":
                    return Databases;
                case "Logins":
                    return Logins;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base and each append in turn, so
            // one append's state reaches the next; the defaults passed here match those in
            // GetBimlAttributeFragment.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopySids", CopySids, default(bool));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "DestinationConnection", DestinationConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LoginsToTransfer", LoginsToTransfer, default(TransferLoginsTaskLoginsToTransfer));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "SourceConnection", SourceConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IfObjectExists", IfObjectExists, TransferTaskObjectExistsOption.Fail);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Databases", Databases);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Logins", Logins);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTransferLoginsTaskNode;
            // Returns false for null or a different type before comparing anything, then requires
            // the base comparison to pass.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Connections compare with ReferenceStructureEquals and plain values with Equals; each
            // list must hold the same names in the same order, so Databases ['x','y'] and
            // ['y','x'] differ.
            return Equals(CopySids, node.CopySids)
                && ReferenceStructureEquals(DestinationConnection, node.DestinationConnection)
                && Equals(LoginsToTransfer, node.LoginsToTransfer)
                && ReferenceStructureEquals(SourceConnection, node.SourceConnection)
                && Equals(IfObjectExists, node.IfObjectExists)
                && System.Linq.Enumerable.SequenceEqual(Databases, node.Databases)
                && System.Linq.Enumerable.SequenceEqual(Logins, node.Logins);
        }
    }
}
