/*
 * Models a send-mail task node. It holds plain string and priority settings as XML attributes, a
 * by-name SMTP connection reference, one owned message-source child and an owned list of file
 * attachments. Both the source and each attachment may be any of eighteen resource node types.
 * ParseAttribute and ParseChild handle this type's XML and fall back to the base task parser,
 * while the connection name stays an unbound reference until BindReference resolves it against a
 * symbol table. The same state is then written back as Biml, XML fragments and JSON, copied
 * through DuplicateHusk followed by DuplicateInto, merged, validated and compared structurally.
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
    public partial class AstSendMailTaskNode : AstTaskNode
    {
        /// <summary>
        /// Each value field is paired with a *SetCount counter, which the setter passes by ref to
        /// the shared helper together with the field.
        /// </summary>
        private string _bccLine;
        private int _bccLineSetCount;
        private string _cCLine;
        private int _cCLineSetCount;
        private string _fromLine;
        private int _fromLineSetCount;
        /// <summary>
        /// Starts at default(SendMailTaskPriority), the same value passed as the default to
        /// EmitAttribute and AppendJsonValue.
        /// </summary>
        private SendMailTaskPriority _priority;
        private int _prioritySetCount;
        /// <summary>
        /// Referenced, not owned: it is filled by BindReference or assigned directly, and it is
        /// absent from DefinedAstNodes.
        /// </summary>
        private AstConnectionBaseNode _smtpConnection;
        private int _smtpConnectionSetCount;
        /// <summary>
        /// Owned child set through SetChild, unlike the connection's SetReference; it holds
        /// whichever resource node ParseChild created last.
        /// </summary>
        private AstTaskResourceNode _source;
        private int _sourceSetCount;
        private string _subject;
        private int _subjectSetCount;
        private string _toLine;
        private int _toLineSetCount;
        /// <summary>
        /// Created once in the constructor and never reassigned, so FileAttachments always returns
        /// the same collection.
        /// </summary>
        private VulcanCollection<AstTaskResourceNode> _fileAttachments;

        public AstSendMailTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name given here matches the property name that GetPropertyValue switches on.
            _fileAttachments = CreateCollection<AstTaskResourceNode>("FileAttachments");
        }

        [AstXNameBinding("BccLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BccLine
        {
            get { return _bccLine; }
            set { SetValue(ref _bccLine, value, "BccLine", ref _bccLineSetCount); }
        }

        [AstXNameBinding("CCLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CCLine
        {
            get { return _cCLine; }
            set { SetValue(ref _cCLine, value, "CCLine", ref _cCLineSetCount); }
        }

        [AstXNameBinding("FromLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FromLine
        {
            get { return _fromLine; }
            set { SetValue(ref _fromLine, value, "FromLine", ref _fromLineSetCount); }
        }

        /// <summary>
        /// Parsing, Biml output and JSON output all treat default(SendMailTaskPriority) as this
        /// property's default value.
        /// </summary>
        [AstXNameBinding("Priority", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SendMailTaskPriority Priority
        {
            get { return _priority; }
            set { SetValue(ref _priority, value, "Priority", ref _prioritySetCount); }
        }

        /// <summary>
        /// The XML attribute holds the connection's name, while the property stores the resolved
        /// node.
        /// </summary>
        [AstXNameBinding("SmtpConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionBaseNode SmtpConnection
        {
            get { return _smtpConnection; }
            set
            {
                SetReference(ref _smtpConnection, value, "SmtpConnection", ref _smtpConnectionSetCount);
                // The partial hook runs after every assignment through this setter, including
                // those from BindReference, ForceNull, DuplicateInto and MergeFrom; with no
                // implementing part, the call is removed at compile time.
                OnSmtpConnectionChanged();
            }
        }

        partial void OnSmtpConnectionChanged();

        /// <summary>
        /// There is one binding for each element name that ParseChild accepts for Source, each
        /// naming the concrete subtype that CreateAstTaskResourceNodeItem builds for it. This list,
        /// the ParseChild condition and the factory switch must all name the same eighteen
        /// elements.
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
        public AstTaskResourceNode Source
        {
            get { return _source; }
            // Assigning replaces any earlier child, so if several resource elements appear
            // directly under the task, the last one parsed becomes Source.
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        [AstXNameBinding("Subject", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Subject
        {
            get { return _subject; }
            set { SetValue(ref _subject, value, "Subject", ref _subjectSetCount); }
        }

        [AstXNameBinding("ToLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ToLine
        {
            get { return _toLine; }
            set { SetValue(ref _toLine, value, "ToLine", ref _toLineSetCount); }
        }

        /// <summary>
        /// FileAttachments accepts the same eighteen element names as Source, but inside a
        /// FileAttachments wrapper element rather than directly under the task.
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
        public VulcanCollection<AstTaskResourceNode> FileAttachments
        {
            get { return _fileAttachments; }
        }

        /// <summary>
        /// Returns the class name, whereas GetSchemaLocalName returns the Biml element name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSendMailTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name used in Biml, distinct from FriendlyTypeNameStatic.
            return "SendMailTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute is parsed through its property's setter and returns at
            // once, so it never also reaches the base parser.
            if (attribute.Name == "BccLine")
            {
                ParseAttributeValue<string>(attribute, "BccLine", value => BccLine = value);
                return;
            }

            if (attribute.Name == "CCLine")
            {
                ParseAttributeValue<string>(attribute, "CCLine", value => CCLine = value);
                return;
            }

            if (attribute.Name == "FromLine")
            {
                ParseAttributeValue<string>(attribute, "FromLine", value => FromLine = value);
                return;
            }

            if (attribute.Name == "Priority")
            {
                // Priority is converted to SendMailTaskPriority by ParseAttributeValue rather than
                // kept as text.
                ParseAttributeValue<SendMailTaskPriority>(attribute, "Priority", value => Priority = value);
                return;
            }

            if (attribute.Name == "SmtpConnectionName")
            {
                // The connection may be declared elsewhere in the document, so only its name is
                // recorded now and BindReference resolves it later.
                AddUnboundReference("SmtpConnection", attribute, context);
                return;
            }

            if (attribute.Name == "Subject")
            {
                ParseAttributeValue<string>(attribute, "Subject", value => Subject = value);
                return;
            }

            if (attribute.Name == "ToLine")
            {
                ParseAttributeValue<string>(attribute, "ToLine", value => ToLine = value);
                return;
            }

            // Unrecognised attributes fall through to the base task parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // A resource element placed directly under the task becomes Source. Example:
            // <SendMailTask><FlatFileResource .../></SendMailTask> passes this test and yields an
            // AstFlatFileResourceNode as Source.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child, "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "FileAttachments", context))
            {
                // Items inside the wrapper use the same factory. Example:
                // <FileAttachments><FileInput/><VariableInput/></FileAttachments> adds an
                // AstFileResourceNode followed by an AstVariableResourceNode.
                ParseCollection<AstTaskResourceNode>(child, FileAttachments, context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Any other child element, including one this type does not know, is left to the base
            // task parser.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new, empty resource node parented to this task; any name
        /// outside the eighteen returns null.
        /// </summary>
        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            // Example: "HadoopScriptResource" yields an AstHadoopScriptResourceNode, while an
            // unrelated name such as "Column" reaches the default branch.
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
            // If the symbol table finds no AstConnectionBaseNode for the name, control falls
            // through to the base class rather than returning false.
            if (propertyName == "SmtpConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    SmtpConnection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears the reference, then still lets the base class handle the same property name.
            if (propertyName == "SmtpConnection")
            {
                SmtpConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // String attributes pass null as their default and Priority passes
            // default(SendMailTaskPriority). The order of these calls is the attribute order in
            // the output, after the base attributes.
            EmitAttribute(builder, "BccLine", BccLine, null);
            EmitAttribute(builder, "CCLine", CCLine, null);
            EmitAttribute(builder, "FromLine", FromLine, null);
            EmitAttribute(builder, "Priority", Priority, default(SendMailTaskPriority));
            EmitReferenceAttribute(builder, "SmtpConnectionName", SmtpConnection);
            EmitAttribute(builder, "Subject", Subject, null);
            EmitAttribute(builder, "ToLine", ToLine, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each emit call sits left of the || so it always runs; with the operands swapped, the
            // first true result would skip the remaining output.
            hasChildren = EmitChild(builder, indentCount, Source) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "FileAttachments", FileAttachments) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Kept in step with GetBimlChildFragment: a Source, any attachment or a base child
            // counts as a child node.
            return Source != null || FileAttachments.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Collects owned descendants only, meaning Source and each attachment, but not
            // SmtpConnection.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Source != null)
            {
                list.Add(Source);
            }
            if (_fileAttachments != null)
            {
                foreach (AstTaskResourceNode item in _fileAttachments)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only the SMTP connection is required here; a missing Source, empty address lines or
            // an empty attachment list are not reported by this method.
            if (SmtpConnection == null)
            {
                ReportRequired(validationReporter, "SmtpConnection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type under the new parent with only its XML mapping
            // copied; DuplicateInto fills in the contents afterwards.
            return new AstSendMailTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target must be an AstSendMailTaskNode, as DuplicateHusk creates; any other type
            // raises ArgumentException.
            var result = targetItem as AstSendMailTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Plain values, including Priority, are copied across directly.
            result.BccLine = BccLine;
            result.CCLine = CCLine;
            result.FromLine = FromLine;
            result.Priority = Priority;
            // The reference goes through duplicateMapping, whereas Source is duplicated as a child
            // and the attachments item by item into the target's own collection.
            result.SmtpConnection = DuplicateReference(SmtpConnection, duplicateMapping);
            result.Source = DuplicateChild(Source, duplicateMapping);
            result.Subject = Subject;
            result.ToLine = ToLine;
            DuplicateCollection(FileAttachments, result.FileAttachments, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: any other node type throws InvalidCastException after the base merge
            // has run but before this type's properties change.
            var node = (AstSendMailTaskNode)frameworkItem;
            BccLine = node.BccLine;
            CCLine = node.CCLine;
            FromLine = node.FromLine;
            Priority = node.Priority;
            // The connection is taken over as the same reference. Source is replaced by whatever
            // MergeChild returns, and the attachments are merged into the existing collection.
            SmtpConnection = node.SmtpConnection;
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
            Subject = node.Subject;
            ToLine = node.ToLine;
            MergeCollection(FileAttachments, node.FileAttachments, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Every helper receives the requested propertyName along with its own property name
            // and, for the reference, the XML attribute name as well.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BccLine", BccLine);
            EmitAttributeXml(propertyName, "CCLine", CCLine);
            EmitAttributeXml(propertyName, "FromLine", FromLine);
            EmitAttributeXml(propertyName, "Priority", Priority);
            EmitReferenceXml(propertyName, "SmtpConnection", "SmtpConnectionName", SmtpConnection);
            EmitAttributeXml(propertyName, "Subject", Subject);
            EmitAttributeXml(propertyName, "ToLine", ToLine);
            EmitChildXml(propertyName, "Source", Source);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names match the strings passed to the setters and CreateCollection; any other name
            // is delegated to the base class.
            switch (propertyName)
            {
                case "BccLine":
                    return BccLine;
                case "CCLine":
                    return CCLine;
                case "FromLine":
                    return FromLine;
                case "Priority":
                    return Priority;
                case "SmtpConnection":
                    return SmtpConnection;
                case "Source":
                    return Source;
                case "Subject":
                    return Subject;
                case "ToLine":
                    return ToLine;
                case "FileAttachments":
                    return FileAttachments;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through each append, so later entries know
            // whether a separator is needed. The append order is the JSON property order, with
            // Source written as a nested child.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BccLine", BccLine, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CCLine", CCLine, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FromLine", FromLine, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Priority", Priority, default(SendMailTaskPriority));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "SmtpConnection", SmtpConnection);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Subject", Subject, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ToLine", ToLine, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FileAttachments", FileAttachments);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstSendMailTaskNode;
            // Rejects other types and base mismatches before comparing this type's fields.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Plain values use Equals, the connection uses ReferenceStructureEquals, Source uses
            // ChildStructureEquals and the attachments use CollectionStructureEquals; the && chain
            // stops at the first mismatch.
            return Equals(BccLine, node.BccLine)
                && Equals(CCLine, node.CCLine)
                && Equals(FromLine, node.FromLine)
                && Equals(Priority, node.Priority)
                && ReferenceStructureEquals(SmtpConnection, node.SmtpConnection)
                && ChildStructureEquals(Source, node.Source)
                && Equals(Subject, node.Subject)
                && Equals(ToLine, node.ToLine)
                && CollectionStructureEquals(FileAttachments, node.FileAttachments);
        }
    }
}
