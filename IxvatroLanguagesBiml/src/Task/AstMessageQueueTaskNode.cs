/*
 * Describes a message queue task with ten scalar settings, one connection reference and two
 * resource children, ReceiveMessage and SendMessage. The connection is parsed as a name, queued as
 * an unbound reference and resolved later by BindReference, and Validate reports it as required
 * while it is null. Both children accept the same eighteen element names, so ParseChild separates
 * them by wrapper elements named after each property, and the Biml output passes those same
 * wrapper names when it writes the children back. One factory method maps each element name to its
 * concrete resource node type for both children. Every override runs the base task step first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    public partial class AstMessageQueueTaskNode : AstTaskNode
    {
        /// <summary>
        /// Each property has a value field and an int counter. The counter is passed by reference
        /// to the setter helper on every write and is not read anywhere else in this class.
        /// </summary>
        private bool _dataFileOverWritable;
        private int _dataFileOverWritableSetCount;
        private MessageQueueTaskEncryptionAlgorithm _encryptionAlgorithm;
        private int _encryptionAlgorithmSetCount;
        private bool _errorIfMessageTimeout;
        private int _errorIfMessageTimeoutSetCount;
        /// <summary>
        /// The resolved connection node. It stays null after parsing until BindReference finds the
        /// name, and Validate reports it as required while it is null.
        /// </summary>
        private AstConnectionBaseNode _msmqConnection;
        private int _msmqConnectionSetCount;
        /// <summary>
        /// An owned child resource set through SetChild, unlike the scalar fields and the
        /// reference. Its concrete type is one of the eighteen subtypes built by
        /// CreateAstTaskResourceNodeItem.
        /// </summary>
        private AstTaskResourceNode _receiveMessage;
        private int _receiveMessageSetCount;
        private string _receiveMessageFromPackageFilter;
        private int _receiveMessageFromPackageFilterSetCount;
        /// <summary>
        /// A plain int with no range check in this class. Zero is the value it starts with and the
        /// default passed to both emitters.
        /// </summary>
        private int _receiveMessageTimeout;
        private int _receiveMessageTimeoutSetCount;
        private bool _removeFromQueue;
        private int _removeFromQueueSetCount;
        /// <summary>
        /// Set through SetChild like _receiveMessage and built by the same factory.
        /// </summary>
        private AstTaskResourceNode _sendMessage;
        private int _sendMessageSetCount;
        private MessageQueueTaskStringCompareType _stringCompareType;
        private int _stringCompareTypeSetCount;
        private string _stringCompareValue;
        private int _stringCompareValueSetCount;
        private bool _use2000Format;
        private int _use2000FormatSetCount;
        private bool _useEncryption;
        private int _useEncryptionSetCount;

        public AstMessageQueueTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataFileOverWritable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DataFileOverWritable
        {
            get { return _dataFileOverWritable; }
            set { SetValue(ref _dataFileOverWritable, value, "DataFileOverWritable", ref _dataFileOverWritableSetCount); }
        }

        [AstXNameBinding("EncryptionAlgorithm", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MessageQueueTaskEncryptionAlgorithm EncryptionAlgorithm
        {
            get { return _encryptionAlgorithm; }
            set { SetValue(ref _encryptionAlgorithm, value, "EncryptionAlgorithm", ref _encryptionAlgorithmSetCount); }
        }

        [AstXNameBinding("ErrorIfMessageTimeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ErrorIfMessageTimeout
        {
            get { return _errorIfMessageTimeout; }
            set { SetValue(ref _errorIfMessageTimeout, value, "ErrorIfMessageTimeout", ref _errorIfMessageTimeoutSetCount); }
        }

        [AstXNameBinding("MsmqConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionBaseNode MsmqConnection
        {
            get { return _msmqConnection; }
            set
            {
                SetReference(ref _msmqConnection, value, "MsmqConnection", ref _msmqConnectionSetCount);
                // Runs after every assignment, including the null set by ForceNull and the
                // assignments from binding, duplication and merging.
                OnMsmqConnectionChanged();
            }
        }

        partial void OnMsmqConnectionChanged();

        /// <summary>
        /// Each binding pairs an element name with the subtype built for it. The same eighteen
        /// names appear on SendMessage, in CreateAstTaskResourceNodeItem and in both long
        /// conditions in ParseChild. Adding a resource type means updating all of these lists
        /// together.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode ReceiveMessage
        {
            get { return _receiveMessage; }
            // SetChild is used instead of SetValue because this node owns the resource rather than
            // pointing at it.
            set { SetChild(ref _receiveMessage, value, "ReceiveMessage", ref _receiveMessageSetCount); }
        }

        [AstXNameBinding("ReceiveMessageFromPackageFilter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ReceiveMessageFromPackageFilter
        {
            get { return _receiveMessageFromPackageFilter; }
            set { SetValue(ref _receiveMessageFromPackageFilter, value, "ReceiveMessageFromPackageFilter", ref _receiveMessageFromPackageFilterSetCount); }
        }

        [AstXNameBinding("ReceiveMessageTimeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ReceiveMessageTimeout
        {
            get { return _receiveMessageTimeout; }
            set { SetValue(ref _receiveMessageTimeout, value, "ReceiveMessageTimeout", ref _receiveMessageTimeoutSetCount); }
        }

        [AstXNameBinding("RemoveFromQueue", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RemoveFromQueue
        {
            get { return _removeFromQueue; }
            set { SetValue(ref _removeFromQueue, value, "RemoveFromQueue", ref _removeFromQueueSetCount); }
        }

        /// <summary>
        /// These bindings are identical to those on ReceiveMessage, so an element name alone does
        /// not tell which of the two properties a resource belongs to.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode SendMessage
        {
            get { return _sendMessage; }
            // Written through SetChild; ParseChild, DuplicateInto and MergeFrom all assign through
            // this setter.
            set { SetChild(ref _sendMessage, value, "SendMessage", ref _sendMessageSetCount); }
        }

        [AstXNameBinding("StringCompareType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MessageQueueTaskStringCompareType StringCompareType
        {
            get { return _stringCompareType; }
            set { SetValue(ref _stringCompareType, value, "StringCompareType", ref _stringCompareTypeSetCount); }
        }

        [AstXNameBinding("StringCompareValue", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string StringCompareValue
        {
            get { return _stringCompareValue; }
            set { SetValue(ref _stringCompareValue, value, "StringCompareValue", ref _stringCompareValueSetCount); }
        }

        [AstXNameBinding("Use2000Format", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool Use2000Format
        {
            get { return _use2000Format; }
            set { SetValue(ref _use2000Format, value, "Use2000Format", ref _use2000FormatSetCount); }
        }

        [AstXNameBinding("UseEncryption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseEncryption
        {
            get { return _useEncryption; }
            set { SetValue(ref _useEncryption, value, "UseEncryption", ref _useEncryptionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMessageQueueTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MessageQueueTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each branch compares against an XName with no namespace and returns once it has
            // handled the attribute, so one branch consumes a matched attribute and unmatched ones
            // reach the base parser.
            if (attribute.Name == "DataFileOverWritable")
            {
                ParseAttributeValue<bool>(attribute, "DataFileOverWritable", value => DataFileOverWritable = value);
                return;
            }

            if (attribute.Name == "EncryptionAlgorithm")
            {
                ParseAttributeValue<MessageQueueTaskEncryptionAlgorithm>(attribute, "EncryptionAlgorithm", value => EncryptionAlgorithm = value);
                return;
            }

            if (attribute.Name == "ErrorIfMessageTimeout")
            {
                ParseAttributeValue<bool>(attribute, "ErrorIfMessageTimeout", value => ErrorIfMessageTimeout = value);
                return;
            }

            if (attribute.Name == "MsmqConnectionName")
            {
                // The connection name is queued under the property name MsmqConnection, not the
                // attribute name MsmqConnectionName, because BindReference checks for the property
                // name.
                AddUnboundReference("MsmqConnection", attribute, context);
                return;
            }

            if (attribute.Name == "ReceiveMessageFromPackageFilter")
            {
                ParseAttributeValue<string>(attribute, "ReceiveMessageFromPackageFilter", value => ReceiveMessageFromPackageFilter = value);
                return;
            }

            if (attribute.Name == "ReceiveMessageTimeout")
            {
                // Parsed as an int through ParseAttributeValue and assigned through the setter.
                ParseAttributeValue<int>(attribute, "ReceiveMessageTimeout", value => ReceiveMessageTimeout = value);
                return;
            }

            if (attribute.Name == "RemoveFromQueue")
            {
                ParseAttributeValue<bool>(attribute, "RemoveFromQueue", value => RemoveFromQueue = value);
                return;
            }

            if (attribute.Name == "StringCompareType")
            {
                ParseAttributeValue<MessageQueueTaskStringCompareType>(attribute, "StringCompareType", value => StringCompareType = value);
                return;
            }

            if (attribute.Name == "StringCompareValue")
            {
                ParseAttributeValue<string>(attribute, "StringCompareValue", value => StringCompareValue = value);
                return;
            }

            if (attribute.Name == "Use2000Format")
            {
                ParseAttributeValue<bool>(attribute, "Use2000Format", value => Use2000Format = value);
                return;
            }

            if (attribute.Name == "UseEncryption")
            {
                ParseAttributeValue<bool>(attribute, "UseEncryption", value => UseEncryption = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // These properties share their element names, so each is also read from a wrapper element
            // named after the property.
            if (IsElement(child, "ReceiveMessage", context))
            {
                // Only the first element inside the wrapper is parsed, and any later elements are
                // ignored. An empty wrapper makes First throw InvalidOperationException. The inner
                // element's name selects the subtype through CreateAstTaskResourceNodeItem.
                ReceiveMessage = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "ReceiveMessage", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "SendMessage", context))
            {
                // Takes the same path as ReceiveMessage, so the wrapper name alone decides which
                // property receives the resource.
                SendMessage = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "SendMessage", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // A resource element with no wrapper, for example a bare FileInput, matches here and
            // becomes ReceiveMessage. The names are tested one by one with IsElement, and the list
            // has to stay in step with the factory.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                ReceiveMessage = ParseSingleton<AstTaskResourceNode>(child, "ReceiveMessage", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                SendMessage = ParseSingleton<AstTaskResourceNode>(child, "SendMessage", context, CreateAstTaskResourceNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Builds a new resource node parented to this task from an element name. For example,
        /// DirectInput yields AstDirectResourceNode and FileInput yields AstFileResourceNode. Any
        /// other name returns null, leaving ParseSingleton to deal with the element.
        /// </summary>
        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TableResource":
                    return new AstTableResourceNode(this);
                case "DirectInput":
                    return new AstDirectResourceNode(this);
                case "EnvironmentVariableResource":
                    return new AstEnvironmentVariableResourceNode(this);
                case "ExternalFileResource":
                    return new AstExternalFileResourceNode(this);
                case "FileNameFromVariableResource":
                    return new AstFileNameFromVariableResourceNode(this);
                case "FileInput":
                    return new AstFileResourceNode(this);
                case "FlatFileResource":
                    return new AstFlatFileResourceNode(this);
                case "HadoopScriptResource":
                    return new AstHadoopScriptResourceNode(this);
                case "IndirectFileResource":
                    return new AstIndirectFileResourceNode(this);
                case "IndirectSqlServerResource":
                    return new AstIndirectSqlServerResourceNode(this);
                case "MaintenanceCleanupFolderTaskResource":
                    return new AstMaintenanceCleanupFolderTaskResourceNode(this);
                case "PackageResource":
                    return new AstPackageResourceNode(this);
                case "PersistFileResource":
                    return new AstPersistFileResourceNode(this);
                case "StringVariableResource":
                    return new AstStringVariableResourceNode(this);
                case "TableFromVariableResource":
                    return new AstTableFromVariableResourceNode(this);
                case "UnmanagedTableResource":
                    return new AstUnmanagedTableResourceNode(this);
                case "VariableInput":
                    return new AstVariableResourceNode(this);
                case "VariablesResource":
                    return new AstVariablesResourceNode(this);
                default:
                    return null;
            }
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "MsmqConnection")
            {
                // Example: a queued MsmqConnectionName value of QueueConn is looked up as an
                // AstConnectionBaseNode. When the lookup returns a node, MsmqConnection is set and
                // true is returned.
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    MsmqConnection = referenceValue;
                    return true;
                }
            }

            // Reached when the lookup returns null or the property is not MsmqConnection. The
            // connection keeps its previous value, and the base binding decides the result.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Only the connection is cleared by this override; the scalars and the two children
            // are left as they are. The base is called for every name.
            if (propertyName == "MsmqConnection")
            {
                MsmqConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each scalar is written after the base task attributes, with its type's default, or
            // null for strings, passed as its default.
            EmitAttribute(builder, "DataFileOverWritable", DataFileOverWritable, default(bool));
            EmitAttribute(builder, "EncryptionAlgorithm", EncryptionAlgorithm, default(MessageQueueTaskEncryptionAlgorithm));
            EmitAttribute(builder, "ErrorIfMessageTimeout", ErrorIfMessageTimeout, default(bool));
            // Written under MsmqConnectionName, the same attribute ParseAttribute queues as an
            // unbound reference, so emitted Biml parses back into the same reference.
            EmitReferenceAttribute(builder, "MsmqConnectionName", MsmqConnection);
            EmitAttribute(builder, "ReceiveMessageFromPackageFilter", ReceiveMessageFromPackageFilter, null);
            EmitAttribute(builder, "ReceiveMessageTimeout", ReceiveMessageTimeout, default(int));
            EmitAttribute(builder, "RemoveFromQueue", RemoveFromQueue, default(bool));
            EmitAttribute(builder, "StringCompareType", StringCompareType, default(MessageQueueTaskStringCompareType));
            EmitAttribute(builder, "StringCompareValue", StringCompareValue, null);
            EmitAttribute(builder, "Use2000Format", Use2000Format, default(bool));
            EmitAttribute(builder, "UseEncryption", UseEncryption, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitWrappedChild sits on the left of each ||, so both children are written even when
            // earlier steps already wrote something. The result is true if any step wrote a child.
            hasChildren = EmitWrappedChild(builder, indentCount, "ReceiveMessage", ReceiveMessage) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "SendMessage", SendMessage) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // The checks stop at the first non-null child, so the base is consulted only when both
            // children are null.
            return ReceiveMessage != null || SendMessage != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Only the two owned children are listed, ReceiveMessage first. The MsmqConnection
            // reference is not added because it is a reference rather than a child.
            if (ReceiveMessage != null)
            {
                list.Add(ReceiveMessage);
            }
            if (SendMessage != null)
            {
                list.Add(SendMessage);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only the connection is checked. Either child may be null, and the scalars may keep
            // their defaults, without a report from this class.
            if (MsmqConnection == null)
            {
                ReportRequired(validationReporter, "MsmqConnection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the two XmlMapping names are copied; every property of the new task starts
            // empty until DuplicateInto fills it.
            return new AstMessageQueueTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMessageQueueTaskNode;
            if (result == null)
            {
                // The base task fields have already been copied into the target when this type
                // check throws.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.DataFileOverWritable = DataFileOverWritable;
            result.EncryptionAlgorithm = EncryptionAlgorithm;
            result.ErrorIfMessageTimeout = ErrorIfMessageTimeout;
            // The reference goes through DuplicateReference and the two children through
            // DuplicateChild, each with the shared duplicateMapping. The scalar values are
            // assigned directly.
            result.MsmqConnection = DuplicateReference(MsmqConnection, duplicateMapping);
            result.ReceiveMessage = DuplicateChild(ReceiveMessage, duplicateMapping);
            result.ReceiveMessageFromPackageFilter = ReceiveMessageFromPackageFilter;
            result.ReceiveMessageTimeout = ReceiveMessageTimeout;
            result.RemoveFromQueue = RemoveFromQueue;
            result.SendMessage = DuplicateChild(SendMessage, duplicateMapping);
            result.StringCompareType = StringCompareType;
            result.StringCompareValue = StringCompareValue;
            result.Use2000Format = Use2000Format;
            result.UseEncryption = UseEncryption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException after the
            // base merge has run.
            var node = (AstMessageQueueTaskNode)frameworkItem;
            DataFileOverWritable = node.DataFileOverWritable;
            EncryptionAlgorithm = node.EncryptionAlgorithm;
            ErrorIfMessageTimeout = node.ErrorIfMessageTimeout;
            // The source's connection object is assigned itself, so both tasks end up referring to
            // the same connection node.
            MsmqConnection = node.MsmqConnection;
            // MergeChild receives both the current child and the source's child, either of which
            // may be null, and its result replaces the current ReceiveMessage.
            ReceiveMessage = MergeChild(ReceiveMessage, node.ReceiveMessage, unboundReferences, mergeBoundXObjects);
            ReceiveMessageFromPackageFilter = node.ReceiveMessageFromPackageFilter;
            ReceiveMessageTimeout = node.ReceiveMessageTimeout;
            RemoveFromQueue = node.RemoveFromQueue;
            SendMessage = MergeChild(SendMessage, node.SendMessage, unboundReferences, mergeBoundXObjects);
            StringCompareType = node.StringCompareType;
            StringCompareValue = node.StringCompareValue;
            Use2000Format = node.Use2000Format;
            UseEncryption = node.UseEncryption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataFileOverWritable", DataFileOverWritable);
            EmitAttributeXml(propertyName, "EncryptionAlgorithm", EncryptionAlgorithm);
            EmitAttributeXml(propertyName, "ErrorIfMessageTimeout", ErrorIfMessageTimeout);
            // The helper receives the requested name, the property name and the attribute name
            // MsmqConnectionName.
            EmitReferenceXml(propertyName, "MsmqConnection", "MsmqConnectionName", MsmqConnection);
            EmitAttributeXml(propertyName, "ReceiveMessageFromPackageFilter", ReceiveMessageFromPackageFilter);
            EmitAttributeXml(propertyName, "ReceiveMessageTimeout", ReceiveMessageTimeout);
            EmitAttributeXml(propertyName, "RemoveFromQueue", RemoveFromQueue);
            EmitAttributeXml(propertyName, "StringCompareType", StringCompareType);
            EmitAttributeXml(propertyName, "StringCompareValue", StringCompareValue);
            EmitAttributeXml(propertyName, "Use2000Format", Use2000Format);
            EmitAttributeXml(propertyName, "UseEncryption", UseEncryption);
            // The two children are written after all the attributes, through the wrapped-child
            // helper.
            EmitWrappedChildXml(propertyName, "ReceiveMessage", ReceiveMessage);
            EmitWrappedChildXml(propertyName, "SendMessage", SendMessage);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names not listed here fall through to the base task lookup; the two children and the
            // reference are returned as the objects themselves.
            switch (propertyName)
            {
                case "DataFileOverWritable":
                    return DataFileOverWritable;
                case "EncryptionAlgorithm":
                    return EncryptionAlgorithm;
                case "ErrorIfMessageTimeout":
                    return ErrorIfMessageTimeout;
                case "MsmqConnection":
                    return MsmqConnection;
                case "ReceiveMessage":
                    return ReceiveMessage;
                case "ReceiveMessageFromPackageFilter":
                    return ReceiveMessageFromPackageFilter;
                case "ReceiveMessageTimeout":
                    return ReceiveMessageTimeout;
                case "RemoveFromQueue":
                    return RemoveFromQueue;
                case "SendMessage":
                    return SendMessage;
                case "StringCompareType":
                    return StringCompareType;
                case "StringCompareValue":
                    return StringCompareValue;
                case "Use2000Format":
                    return Use2000Format;
                case "UseEncryption":
                    return UseEncryption;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through every append, so each call sees
            // the state the previous one left. The appends follow the order of the class's
            // properties, with the children in their places.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataFileOverWritable", DataFileOverWritable, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EncryptionAlgorithm", EncryptionAlgorithm, default(MessageQueueTaskEncryptionAlgorithm));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorIfMessageTimeout", ErrorIfMessageTimeout, default(bool));
            // AppendJsonReference takes no includeDefaultValues flag, unlike the value appends
            // around it.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "MsmqConnection", MsmqConnection);
            // The children receive the same full set of flags that was passed to base.GetJson.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReceiveMessage", ReceiveMessage);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReceiveMessageFromPackageFilter", ReceiveMessageFromPackageFilter, null);
            // Zero is passed as the timeout's default.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReceiveMessageTimeout", ReceiveMessageTimeout, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RemoveFromQueue", RemoveFromQueue, default(bool));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "SendMessage", SendMessage);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StringCompareType", StringCompareType, default(MessageQueueTaskStringCompareType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StringCompareValue", StringCompareValue, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Use2000Format", Use2000Format, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseEncryption", UseEncryption, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstMessageQueueTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first difference. The reference uses
            // ReferenceStructureEquals, the children use ChildStructureEquals, and the scalars use
            // object.Equals, under which two null strings count as equal.
            return Equals(DataFileOverWritable, node.DataFileOverWritable)
                && Equals(EncryptionAlgorithm, node.EncryptionAlgorithm)
                && Equals(ErrorIfMessageTimeout, node.ErrorIfMessageTimeout)
                && ReferenceStructureEquals(MsmqConnection, node.MsmqConnection)
                && ChildStructureEquals(ReceiveMessage, node.ReceiveMessage)
                && Equals(ReceiveMessageFromPackageFilter, node.ReceiveMessageFromPackageFilter)
                && Equals(ReceiveMessageTimeout, node.ReceiveMessageTimeout)
                && Equals(RemoveFromQueue, node.RemoveFromQueue)
                && ChildStructureEquals(SendMessage, node.SendMessage)
                && Equals(StringCompareType, node.StringCompareType)
                && Equals(StringCompareValue, node.StringCompareValue)
                && Equals(Use2000Format, node.Use2000Format)
                && Equals(UseEncryption, node.UseEncryption);
        }
    }
}
