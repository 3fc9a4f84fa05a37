/*
 * Base for task nodes that hold an ordered collection of child tasks plus a ConstraintMode
 * attribute. While parsing, a "Tasks" child element is handed to ParseCollection together with
 * CreateAstTaskNodeItem, which turns each element name into a new task node whose parent is this
 * container; the binding attributes on Tasks list the same names and types. The collection and
 * ConstraintMode then flow through Biml and JSON output, DefinedAstNodes, duplication, merging,
 * lookup by name and structural comparison. Each of those overrides calls the base first and adds
 * this class's part after it.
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
    public abstract partial class AstContainerTaskBaseNode : AstTaskNode
    {
        /// <summary>
        /// Created once in the constructor and never reassigned; the Tasks property exposes this
        /// same instance, so callers add and remove children on it directly.
        /// </summary>
        private VulcanCollection<AstTaskNode> _tasks;
        /// <summary>
        /// Has no initializer, so it starts at default(ContainerConstraintMode), the value also
        /// passed as the default to EmitAttribute and AppendJsonValue.
        /// </summary>
        private ContainerConstraintMode _constraintMode;
        private int _constraintModeSetCount;

        protected AstContainerTaskBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name given to CreateCollection matches the "Tasks" used by ParseChild,
            // EmitCollection, GetPropertyValue and AppendJsonCollection.
            _tasks = CreateCollection<AstTaskNode>("Tasks");
        }

        /// <summary>
        /// These bindings pair each child element name with the task type it stands for;
        /// CreateAstTaskNodeItem repeats the same pairs in the same order, so adding or renaming a
        /// task kind means changing both places together.
        /// </summary>
        [AstXNameBinding("Package", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageNode))]
        [AstXNameBinding("Container", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstContainerTaskNode))]
        [AstXNameBinding("ExecuteSQL", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExecuteSqlTaskNode))]
        [AstXNameBinding("Dataflow", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowTaskNode))]
        [AstXNameBinding("Event", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTaskEventHandlerNode))]
        [AstXNameBinding("AzureBlobDownloadTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAzureBlobDownloadTaskNode))]
        [AstXNameBinding("AzureSqlDataWarehouseUploadTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAzureSqlDataWarehouseUploadTaskNode))]
        [AstXNameBinding("BackupDatabaseTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstBackupDatabaseTaskNode))]
        [AstXNameBinding("BulkInsertTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstBulkInsertTaskNode))]
        [AstXNameBinding("CdcControlTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCdcControlTaskNode))]
        [AstXNameBinding("CheckDatabaseIntegrityTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCheckDatabaseIntegrityTaskNode))]
        [AstXNameBinding("CustomTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCustomTaskNode))]
        [AstXNameBinding("ExecuteSqlServerAgentJobTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExecuteSqlServerAgentJobTaskNode))]
        [AstXNameBinding("ExecuteTSqlStatementTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExecuteTSqlStatementTaskNode))]
        [AstXNameBinding("ExpressionTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExpressionTaskNode))]
        [AstXNameBinding("HadoopFileSystemTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopFileSystemTaskNode))]
        [AstXNameBinding("HadoopHiveTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopHiveTaskNode))]
        [AstXNameBinding("HadoopPigTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopPigTaskNode))]
        [AstXNameBinding("HistoryCleanupTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHistoryCleanupTaskNode))]
        [AstXNameBinding("MaintenanceCleanupTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupTaskNode))]
        [AstXNameBinding("MessageQueueTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMessageQueueTaskNode))]
        [AstXNameBinding("SendMailTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstSendMailTaskNode))]
        [AstXNameBinding("TransferDatabaseTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTransferDatabaseTaskNode))]
        [AstXNameBinding("TransferErrorMessagesTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTransferErrorMessagesTaskNode))]
        [AstXNameBinding("TransferJobsTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTransferJobsTaskNode))]
        [AstXNameBinding("TransferLoginsTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTransferLoginsTaskNode))]
        [AstXNameBinding("TransferMasterStoredProceduresTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTransferMasterStoredProceduresTaskNode))]
        [AstXNameBinding("TransferSqlServerObjectsTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTransferSqlServerObjectsTaskNode))]
        [AstXNameBinding("XmlTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstXmlTaskNode))]
        [AstXNameBinding("ForEachAdlsGen2Loop", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForEachAdlsGen2LoopNode))]
        [AstXNameBinding("ForEachAdlsLoop", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForEachAdlsLoopNode))]
        [AstXNameBinding("ForEachItemLoop", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForEachItemLoopNode))]
        [AstXNameBinding("ForEachAzureBlobLoop", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForEachAzureBlobLoopNode))]
        [AstXNameBinding("ForEachFromVariableLoop", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForEachFromVariableLoopNode))]
        [AstXNameBinding("ForEachHdfsLoop", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForEachHdfsLoopNode))]
        [AstXNameBinding("ForEachNodeListLoop", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForEachNodeListLoopNode))]
        [AstXNameBinding("ForLoopContainerTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstForLoopContainerTaskNode))]
        [AstXNameBinding("AnalysisServicesProcessingTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAnalysisServicesProcessingTaskNode))]
        [AstXNameBinding("FileSystemTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileSystemTaskNode))]
        [AstXNameBinding("FtpTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFtpTaskNode))]
        [AstXNameBinding("MergeTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMergeTaskNode))]
        [AstXNameBinding("RebuildIndexTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstRebuildIndexTaskNode))]
        [AstXNameBinding("ReorganizeIndexTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstReorganizeIndexTaskNode))]
        [AstXNameBinding("RetryContainerTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstRetryContainerTaskNode))]
        [AstXNameBinding("ShrinkDatabaseTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstShrinkDatabaseTaskNode))]
        [AstXNameBinding("UpdateStatisticsTask", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUpdateStatisticsTaskNode))]
        [AstXNameBinding("Script", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstScriptTaskNode))]
        [AstXNameBinding("StagingContainer", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStagingContainerTaskNode))]
        public VulcanCollection<AstTaskNode> Tasks
        {
            // No setter: the collection object stays the same for the node's lifetime and only its
            // contents change.
            get { return _tasks; }
        }

        [AstXNameBinding("ConstraintMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ContainerConstraintMode ConstraintMode
        {
            get { return _constraintMode; }
            // Set through SetValue with its own counter, so parsing, DuplicateInto and MergeFrom
            // take the same path as a direct assignment.
            set { SetValue(ref _constraintMode, value, "ConstraintMode", ref _constraintModeSetCount); }
        }

        /// <summary>
        /// Hides the base's static member with new; which text is seen depends on the type named at
        /// the access.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstContainerTaskBaseNode"; }
        }

        /// <summary>
        /// Only ConstraintMode is handled here, and the return after a match keeps the base from
        /// handling it too; every other attribute name goes to base.ParseAttribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConstraintMode")
            {
                ParseAttributeValue<ContainerConstraintMode>(attribute, "ConstraintMode", value => ConstraintMode = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // The "Tasks" element wraps the individual task elements; its children are parsed into
            // the existing Tasks collection rather than a new one, and the method returns so the
            // base does not also handle the wrapper.
            if (IsElement(child, "Tasks", context))
            {
                // CreateAstTaskNodeItem is passed as the factory; ParseCollection supplies an
                // element name and gets back a newly constructed node of the matching type whose
                // only input so far is this container as parent.
                ParseCollection<AstTaskNode>(child, Tasks, context, CreateAstTaskNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps a child element name to a fresh task node with this container as parentItem; for
        /// example "ExecuteSQL" yields an AstExecuteSqlTaskNode and "Event" an
        /// AstTaskEventHandlerNode. Matching is exact and case-sensitive, as with any C# string
        /// switch, so "executesql" falls to the default.
        /// </summary>
        private AstTaskNode CreateAstTaskNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "Package":
                    return new AstPackageNode(this);
                case "Container":
                    return new AstContainerTaskNode(this);
                case "ExecuteSQL":
                    return new AstExecuteSqlTaskNode(this);
                case "Dataflow":
                    return new AstDataflowTaskNode(this);
                case "Event":
                    return new AstTaskEventHandlerNode(this);
                case "AzureBlobDownloadTask":
                    return new AstAzureBlobDownloadTaskNode(this);
                case "AzureSqlDataWarehouseUploadTask":
                    return new AstAzureSqlDataWarehouseUploadTaskNode(this);
                case "BackupDatabaseTask":
                    return new AstBackupDatabaseTaskNode(this);
                case "BulkInsertTask":
                    return new AstBulkInsertTaskNode(this);
                case "CdcControlTask":
                    return new AstCdcControlTaskNode(this);
                case "CheckDatabaseIntegrityTask":
                    return new AstCheckDatabaseIntegrityTaskNode(this);
                case "CustomTask":
                    return new AstCustomTaskNode(this);
                case "ExecuteSqlServerAgentJobTask":
                    return new AstExecuteSqlServerAgentJobTaskNode(this);
                case "ExecuteTSqlStatementTask":
                    return new AstExecuteTSqlStatementTaskNode(this);
                case "ExpressionTask":
                    return new AstExpressionTaskNode(this);
                case "HadoopFileSystemTask":
                    return new AstHadoopFileSystemTaskNode(this);
                case "HadoopHiveTask":
                    return new AstHadoopHiveTaskNode(this);
                case "HadoopPigTask":
                    return new AstHadoopPigTaskNode(this);
                case "HistoryCleanupTask":
                    return new AstHistoryCleanupTaskNode(this);
                case "MaintenanceCleanupTask":
                    return new AstMaintenanceCleanupTaskNode(this);
                case "MessageQueueTask":
                    return new AstMessageQueueTaskNode(this);
                case "SendMailTask":
                    return new AstSendMailTaskNode(this);
                case "TransferDatabaseTask":
                    return new AstTransferDatabaseTaskNode(this);
                case "TransferErrorMessagesTask":
                    return new AstTransferErrorMessagesTaskNode(this);
                case "TransferJobsTask":
                    return new AstTransferJobsTaskNode(this);
                case "TransferLoginsTask":
                    return new AstTransferLoginsTaskNode(this);
                case "TransferMasterStoredProceduresTask":
                    return new AstTransferMasterStoredProceduresTaskNode(this);
                case "TransferSqlServerObjectsTask":
                    return new AstTransferSqlServerObjectsTaskNode(this);
                case "XmlTask":
                    return new AstXmlTaskNode(this);
                case "ForEachAdlsGen2Loop":
                    return new AstForEachAdlsGen2LoopNode(this);
                case "ForEachAdlsLoop":
                    return new AstForEachAdlsLoopNode(this);
                case "ForEachItemLoop":
                    return new AstForEachItemLoopNode(this);
                case "ForEachAzureBlobLoop":
                    return new AstForEachAzureBlobLoopNode(this);
                case "ForEachFromVariableLoop":
                    return new AstForEachFromVariableLoopNode(this);
                case "ForEachHdfsLoop":
                    return new AstForEachHdfsLoopNode(this);
                case "ForEachNodeListLoop":
                    return new AstForEachNodeListLoopNode(this);
                case "ForLoopContainerTask":
                    return new AstForLoopContainerTaskNode(this);
                case "AnalysisServicesProcessingTask":
                    return new AstAnalysisServicesProcessingTaskNode(this);
                case "FileSystemTask":
                    return new AstFileSystemTaskNode(this);
                case "FtpTask":
                    return new AstFtpTaskNode(this);
                case "MergeTask":
                    return new AstMergeTaskNode(this);
                case "RebuildIndexTask":
                    return new AstRebuildIndexTaskNode(this);
                case "ReorganizeIndexTask":
                    return new AstReorganizeIndexTaskNode(this);
                case "RetryContainerTask":
                    return new AstRetryContainerTaskNode(this);
                case "ShrinkDatabaseTask":
                    return new AstShrinkDatabaseTaskNode(this);
                case "UpdateStatisticsTask":
                    return new AstUpdateStatisticsTaskNode(this);
                case "Script":
                    return new AstScriptTaskNode(this);
                case "StagingContainer":
                    return new AstStagingContainerTaskNode(this);
                // Any name not listed returns null; what becomes of that element is left to
                // ParseCollection.
                default:
                    return null;
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written after the base attributes; the default argument is
            // default(ContainerConstraintMode), matching the field's starting value.
            EmitAttribute(builder, "ConstraintMode", ConstraintMode, default(ContainerConstraintMode));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written before Tasks, so the base's child elements come ahead of
            // the task list in the output.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it always runs; with hasChildren first, a
            // true result from the base would short-circuit and the tasks would never be written.
            // The result is true if either the base or the collection reported output.
            hasChildren = EmitCollection(builder, indentCount, "Tasks", Tasks) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-empty Tasks answers true without asking the base; with zero tasks the answer
            // comes from the base alone.
            return Tasks.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // _tasks is assigned in this class's constructor body, which runs after the base
            // constructor, so the check covers a call that reaches this override before then.
            if (_tasks != null)
            {
                // Adds only the direct children, in collection order, after whatever the base
                // returned; nodes nested inside those tasks are not walked here.
                foreach (AstTaskNode item in _tasks)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first and writes to the target before its type is checked, so a
            // wrong target is already partly written when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstContainerTaskBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The same duplicateMapping dictionary passed to the base is handed to
            // DuplicateCollection, so the child copies share one mapping with the rest of this
            // duplication; the target's Tasks collection is filled in place.
            DuplicateCollection(Tasks, result.Tasks, duplicateMapping);
            // ConstraintMode is set after the children, through the target's setter.
            result.ConstraintMode = ConstraintMode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of another type throws InvalidCastException rather than
            // the ArgumentException used by DuplicateInto.
            var node = (AstContainerTaskBaseNode)frameworkItem;
            // The children are merged with the same unboundReferences and mergeBoundXObjects the
            // base received; ConstraintMode is then overwritten with the source's value even when
            // that value is the default.
            MergeCollection(Tasks, node.Tasks, unboundReferences, mergeBoundXObjects);
            ConstraintMode = node.ConstraintMode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only ConstraintMode is emitted as an attribute here, after the base's output.
            EmitAttributeXml(propertyName, "ConstraintMode", ConstraintMode);
        }

        /// <summary>
        /// "Tasks" returns the live collection, not a copy, so changes made through the result
        /// change this node; ConstraintMode comes back boxed, and any other name is resolved by the
        /// base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Tasks":
                    return Tasks;
                case "ConstraintMode":
                    return ConstraintMode;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base and then each append
            // call in turn, so each call sees the value the previous one left.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The collection goes through AppendJsonCollection with every flag, including
            // includeEmptyCollections, while ConstraintMode is appended with
            // default(ContainerConstraintMode) as its default value.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Tasks", Tasks);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ConstraintMode", ConstraintMode, default(ContainerConstraintMode));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstContainerTaskBaseNode;
            // Null or a different type returns false before the base comparison runs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The task collections are compared first; ConstraintMode is checked only when they
            // match, and the two enum values are compared by value through the static
            // object.Equals.
            return CollectionStructureEquals(Tasks, node.Tasks)
                && Equals(ConstraintMode, node.ConstraintMode);
        }
    }
}
