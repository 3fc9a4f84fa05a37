/*
 * Builds the SSIS Backup Database task for an AstBackupDatabaseTaskNode by creating the base
 * executable and attaching an SqlTaskData XML element as its ObjectData. Private helpers turn the
 * node's enum choices into the integer codes the element stores. The destination helper also
 * appends BackupDestinationList children, so the element must exist before it is called. The
 * package version decides which attributes are written: some only before Ssis2014, others only
 * from Ssis2014 on.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    internal static class BackupDatabaseTranslator
    {
        /// <summary>
        /// The attribute ties this entry point to AstBackupDatabaseTaskNode; it accepts any AstNode
        /// and hands matching nodes to the typed overload.
        /// </summary>
        [AstToSsisTranslator(typeof(AstBackupDatabaseTaskNode))]
        static public IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is not AstBackupDatabaseTaskNode btNode)
            {
                // Any other node type yields null and no executable.
                return null;
            }

            return Translate(btNode, parentItem, context);
        }

        static public IExecutable Translate(AstBackupDatabaseTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                // The log event is ended in the finally block, so it is closed even when
                // translation throws.
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstBackupDatabaseTaskNode", node.ScopedName);

                // The shared task translator builds the generic executable; everything after this
                // only fills in its ObjectData.
                var executable = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                GetBackupCompressionOption(node, out var backupCompressionOption);

                GetBackupAction(node, out var backupAction, out var backupIsIncremental);

                // Expiration counts as specified when either retain days or an expire date is
                // given. RetainDays 0 already counts, because only -1 means unset. Example:
                // RetainDays -1 and ExpireDate MinValue gives false, so UseExpiration is false.
                var expireDateSpecified = node.RetainDays > -1 || node.ExpireDate > DateTime.MinValue;
                // This becomes InDays: true means the retention is given as a day count rather
                // than as the ExpireDate.
                var retainDaysEmitted = node.RetainDays > -1 ? true : false;

                // The element is created before the destination helper runs because that helper
                // appends its BackupDestinationList children to it.
                var objectData = new XElement("{www.microsoft.com/sqlserver/dts/tasks/sqltask}SqlTaskData");

                GetBackupDestinationModeParameters(node, objectData, out var backupDeviceType, out var backupDestinationType, out var backupDestinationAutoFolderPath, out var backupActionForExistingBackups, out var createSubFolder, out var backupExtension);

                string connection = Utility.LookupConnection(context, parentItem, node.Connection.Name);

                // in 2012 there is no "None" option; will fail validation if not set
                if ((context.SsisVersion < Context.PackageVersion.Ssis2014) || !String.IsNullOrEmpty(connection))
                {
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}Connection", connection));
                }

                // Before Ssis2014 the element also carries the Execute SQL style attributes, with
                // fixed values: no timeout, an empty direct-input statement, code page 1252 and no
                // result set.
                if (context.SsisVersion < Context.PackageVersion.Ssis2014)
                {
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}TimeOut", 0));
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}IsStoredProc", false));
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BypassPrepare", true));
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}SqlStmtSourceType",
                        EnumTranslator.ConvertToString(SsisExecuteSqlSqlStatementSourceType.DirectInput)));
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}SqlStatementSource", string.Empty));
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}CodePage", 1252));
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}ResultType",
                        EnumTranslator.ConvertToString(SsisExecuteSqlResultSetType.ResultSetType_None)));
                }

                // The database selection helper writes the selection mode and the listed databases
                // onto the same element.
                MaintenancePlanTranslatorUtility.LowerDatabaseSelections(node, objectData, node.DatabaseSelectionMode, node.Databases, context);
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}ServerVersion", node.ServerVersion.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}ExtendedLogging", true));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}LocalConnectionForLogging", string.Empty));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}TaskName", node.Name));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}IgnoreDatabasesInNotOnlineState", node.IgnoreDatabasesInNotOnlineState));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupAction", backupAction));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupIsIncremental", backupIsIncremental));
                // Filegroups and files are joined with commas, for example FG1 and FG2 give
                // "FG1,FG2"; an empty list gives an empty string.
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupFileGroupsFiles", node.FilegroupsFiles.Count > 0 ? string.Join(",", node.FilegroupsFiles.ToArray()) : string.Empty));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupDeviceType", backupDeviceType));
                // Disk maps to 2 (Directory); every other device type maps to 1 (File).
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupPhisycalDestinationType", node.BackupDeviceType == BackupDatabaseTaskDevice.Disk ? 2 : 1)); //1-File, 2-Directory(Folder)
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupDestinationType", backupDestinationType)); //0-Auto, 1-Manual
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupDestinationAutoFolderPath", backupDestinationAutoFolderPath));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupActionForExistingBackups", backupActionForExistingBackups)); //0-AppendToExisting, 1-OverwriteExisting
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupCreateSubFolder", createSubFolder));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupFileExtension", backupExtension));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupVerifyIntegrity", node.VerifyIntegrity));
                // The "s" format with the invariant culture gives a sortable timestamp such as
                // 2020-01-31T00:00:00. An unset date is written as DateTime.MinValue in that form.
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}ExpireDate", node.ExpireDate.ToString("s", System.Globalization.CultureInfo.InvariantCulture)));
                // An unset RetainDays of -1 is written as 14. Any other value is written as given,
                // for example 7 gives 7 together with InDays true.
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}RetainDays", node.RetainDays == -1 ? 14 : node.RetainDays));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}InDays", retainDaysEmitted));
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupCompressionAction", backupCompressionOption));
                // UseExpiration goes through Utility.BoolString with the context, unlike the other
                // boolean attributes, which XAttribute formats directly.
                objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}UseExpiration", Utility.BoolString(context, expireDateSpecified)));

                // BackupTailLog is written only before Ssis2014, and CopyOnlyBackup and
                // IgnoreReplicaType only from Ssis2014 on. No version gets both sets.
                if (context.SsisVersion < Context.PackageVersion.Ssis2014)
                {
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupTailLog", node.BackupTailLog));
                }

                if (context.SsisVersion >= Context.PackageVersion.Ssis2014)
                {
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}CopyOnlyBackup", node.CopyOnlyBackup));
                    objectData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}IgnoreReplicaType", node.IgnoreReplicaType));
                }

                // Declaring the xmlns attribute makes the element serialize with the SQLTask
                // prefix for the sqltask namespace.
                objectData.Add(new XAttribute("{http://www.w3.org/2000/xmlns/}SQLTask", "www.microsoft.com/sqlserver/dts/tasks/sqltask"));

                // The finished element is wrapped as UnencodedXml and becomes the task's object
                // data.
                executable.ObjectData = new UnencodedXml(objectData);

                return executable;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Sets the destination codes from whichever destination subtype the node holds. For a
        /// manual destination it also appends one BackupDestinationList element per destination to
        /// objectData.
        /// </summary>
        static private void GetBackupDestinationModeParameters(AstBackupDatabaseTaskNode node, XElement objectData, out int backupDeviceType, out int backupDestinationType, out string backupDestinationAutoFolderPath, out int backupActionForExistingBackups, out bool createSubFolder, out string backupExtension)
        {
            var autoNode = node.BackupDestination as AstAutomaticDatabaseBackupDestinationNode;
            var manualNode = node.BackupDestination as AstManualDatabaseBackupDestinationNode;

            // These defaults remain when BackupDestination is neither subtype: destination type 0,
            // device type 0, empty path and extension, and no destination list entries.
            backupDestinationType = 0;
            backupDeviceType = 0;
            backupDestinationAutoFolderPath = string.Empty;
            backupExtension = string.Empty;
            createSubFolder = false;
            backupActionForExistingBackups = 0;

            // "automatic"

            if (autoNode != null)
            {
                // Automatic: destination type 0 (Auto) with device type 2. A null folder or
                // extension becomes an empty string, so the attributes are still written.
                backupDestinationType = 0;
                backupDeviceType = 2;
                backupDestinationAutoFolderPath = autoNode.Folder ?? string.Empty;
                backupExtension = autoNode.BackupFileExtension ?? string.Empty;
                createSubFolder = autoNode.CreateSubfolder;

                return;
            }

            // "manual, add the defined destinations"

            if (manualNode != null)
            {
                // Manual: destination type 1. Append maps to 0 and every other
                // ExistingBackupsAction maps to 1 (overwrite).
                backupDestinationType = 1;
                backupDeviceType = 0;
                backupActionForExistingBackups = manualNode.ExistingBackupsAction == BackupDatabaseTaskBackupFilesExist.Append ? 0 : 1;

                foreach (var destination in manualNode.Destinations)
                {
                    int backupLocation;

                    // File maps to 1, Tape to 0 and Url to 2. Any other destination type falls
                    // back to 0, the same code as Tape.
                    switch (destination.DestinationType)
                    {
                        case BackupDatabaseTaskManualDestinationDeviceType.File:
                            backupLocation = 1;
                            break;
                        case BackupDatabaseTaskManualDestinationDeviceType.Tape:
                            backupLocation = 0;
                            break;
                        case BackupDatabaseTaskManualDestinationDeviceType.Url:
                            backupLocation = 2;
                            break;
                        default:
                            backupLocation = 0;
                            break;
                    }

                    // The code and the name are joined with a comma, for example a File
                    // destination named db.bak gives "1,db.bak".
                    var backupDestinationLocationValue = string.Join(",", backupLocation.ToString(System.Globalization.CultureInfo.InvariantCulture), destination.Name);

                    var destinationLocation = new XElement("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupDestinationList");
                    destinationLocation.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sqltask}BackupDestinationLocation", backupDestinationLocationValue)); //format: <<Backup type_enum>>,<<File name of destination>>

                    objectData.Add(destinationLocation);
                }
            }
        }

        /// <summary>
        /// Full and differential backups share action 0 and differ only in the incremental flag.
        /// Transaction maps to 2, and unlisted actions fall back to a full backup.
        /// </summary>
        static private void GetBackupAction(AstBackupDatabaseTaskNode node, out int backupAction, out bool backupIsIncremental)
        {
            switch (node.BackupAction)
            {
                case BackupDatabaseTaskBackupAction.DatabaseFull:
                    backupAction = 0;
                    backupIsIncremental = false;
                    break;
                case BackupDatabaseTaskBackupAction.DatabaseDifferential:
                    backupAction = 0;
                    backupIsIncremental = true;
                    break;
                case BackupDatabaseTaskBackupAction.Transaction:
                    backupAction = 2;
                    backupIsIncremental = false;
                    break;
                default:
                    backupAction = 0;
                    backupIsIncremental = false;
                    break;
            }
        }

        /// <summary>
        /// Default maps to 0, Preferred to 1 and Never to 2. Unlisted options fall back to 0, the
        /// same as Default.
        /// </summary>
        static private void GetBackupCompressionOption(AstBackupDatabaseTaskNode node, out int backupCompressionOption)
        {
            switch (node.BackupCompressionOption)
            {
                case BackupDatabaseTaskBackupCompressionOption.Default:
                    backupCompressionOption = 0;
                    break;
                case BackupDatabaseTaskBackupCompressionOption.Preferred:
                    backupCompressionOption = 1;
                    break;
                case BackupDatabaseTaskBackupCompressionOption.Never:
                    backupCompressionOption = 2;
                    break;
                default:
                    backupCompressionOption = 0;
                    break;
            }
        }
    }
}
