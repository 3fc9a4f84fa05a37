/*
 * Builds the SSIS executable for a Biml Maintenance Cleanup task node. The registered untyped
 * Translate casts the node and forwards it to the typed overload. That overload takes the base
 * task from ExecutableTranslator.TranslateTaskNode and checks whether the node's FileResource is a
 * single file or a folder. It maps the age unit to an integer code and writes a SqlTaskData
 * element. That element describes what to delete: a specific file, or files in a folder by
 * extension, optionally limited by age. The version check chooses between the older-target Execute
 * SQL defaults and the DeleteFromAllBricks flag.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using System.Globalization;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    static class MaintenanceCleanupTranslator
    {
        /// <summary>
        /// Namespace for every SqlTaskData attribute, also declared on the element under the prefix
        /// SQLTask.
        /// </summary>
        private static readonly XNamespace SQLTask = "www.microsoft.com/sqlserver/dts/tasks/sqltask";

        [AstToSsisTranslator(typeof(AstMaintenanceCleanupTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            var maintenanceCleanupTask = node as AstMaintenanceCleanupTaskNode;
            // Any other node type yields null rather than an exception.
            return maintenanceCleanupTask != null ? Translate(maintenanceCleanupTask, parentItem, context) : null;
        }

        public static IExecutable Translate(AstMaintenanceCleanupTaskNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared before the try so the finally block can close the log event on every exit
            // path.
            LogEvent logger = null;
            try
            {
                logger = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new[] { "AstMaintenanceCleanupTaskNode", node.ScopedName });
                var sqlTask = ExecutableTranslator.TranslateTaskNode
                    (
                    node,
                    parentItem,
                    context);

                // Each cast yields null when FileResource is not of that type. The attributes
                // below fall back to an empty string or false for whichever one is null, and both
                // are null when FileResource is neither kind.
                var fileResource = node.FileResource as AstFileResourceNode;
                var folderResource = node.FileResource as AstMaintenanceCleanupFolderTaskResourceNode;

                // Hour maps to 5, Day to 0, Week to 1, Month to 2 and Year to 3. The result is
                // written to TimeUnitsType.
                int timeUnits;
                switch (node.OlderThanTimeUnitType)
                {
                    case TimeUnit.Hour:
                        timeUnits = 5;
                        break;
                    case TimeUnit.Day:
                        timeUnits = 0;
                        break;
                    case TimeUnit.Week:
                        timeUnits = 1;
                        break;
                    case TimeUnit.Month:
                        timeUnits = 2;
                        break;
                    case TimeUnit.Year:
                        timeUnits = 3;
                        break;
                    // An unsupported unit falls back to 0, the same code as Day. It reports a
                    // warning tied to this node and its OlderThanTimeUnitType property, with an
                    // invariant-culture message and a suggested remedy, and translation goes on.
                    default:
                        timeUnits = 0;
                        context.RunnableContext.ValidationReporter.Report("SsisEmitterPhase", node, nameof(node.OlderThanTimeUnitType), Severity.Warning, ValidationCode.IXVATRO_CODE, 
                            String.Format(CultureInfo.InvariantCulture, "Time Units of {0} are not supported", node.OlderThanTimeUnitType),
                            "Use a supported Time Unit"
                            );
                        break;
                }

                var ddData = new XElement(SQLTask + "SqlTaskData");
                // The connection is resolved and written for every target, without an empty-name
                // check.
                ddData.Add(new XAttribute(SQLTask + "Connection", Utility.LookupConnection(context, parentItem, node.Connection.Name)));

                // Older targets get fixed Execute SQL settings: timeout 0, not a stored procedure,
                // bypass prepare, direct input with an empty statement, code page 1252 and no
                // result set.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012)
                {
                    ddData.Add(new XAttribute(SQLTask + "TimeOut", 0));
                    ddData.Add(new XAttribute(SQLTask + "IsStoredProc", Utility.BoolString(context, false)));
                    ddData.Add(new XAttribute(SQLTask + "BypassPrepare", Utility.BoolString(context, true)));
                    ddData.Add(new XAttribute(SQLTask + "SqlStmtSourceType",
                        EnumTranslator.ConvertToString(SsisExecuteSqlSqlStatementSourceType.DirectInput)));
                    ddData.Add(new XAttribute(SQLTask + "SqlStatementSource", string.Empty));
                    ddData.Add(new XAttribute(SQLTask + "CodePage", 1252));
                    ddData.Add(new XAttribute(SQLTask + "ResultType", EnumTranslator.ConvertToString(SsisExecuteSqlResultSetType.ResultSetType_None)));
                }
                else
                {
                    // DeleteFromAllBricks is written only from Sql2012 on, as the alternative to
                    // the older-target defaults.
                    ddData.Add(new XAttribute(SQLTask + "DeleteFromAllBricks", Utility.BoolString(context, node.DeleteFromAllBricks)));
                }

                ddData.Add(new XAttribute(SQLTask + "ServerVersion", node.ServerVersion));
                ddData.Add(new XAttribute(SQLTask + "ExtendedLogging", Utility.BoolString(context, true)));
                ddData.Add(new XAttribute(SQLTask + "LocalConnectionForLogging", string.Empty));
                ddData.Add(new XAttribute(SQLTask + "TaskName", node.Name));
                ddData.Add(new XAttribute(SQLTask + "IgnoreDatabasesInNotOnlineState", Utility.BoolString(context, false)));
                // AllFiles gives 0 and any other file type gives 1.
                ddData.Add(new XAttribute(SQLTask + "FileTypeSelected", node.FileTypeSelected == MaintenanceCleanupTaskFileType.AllFiles ? 0 : 1));
                // FilePath is taken from the file resource's connection. It is empty when the
                // resource is a folder or absent.
                ddData.Add(new XAttribute(SQLTask + "FilePath", fileResource == null ? string.Empty : fileResource.FileConnection.FilePath));
                ddData.Add(new XAttribute(SQLTask + "FolderPath", folderResource == null ? string.Empty : folderResource.Folder));
                // CleanSubFolders copies IncludeFirstLevelSubfolders for a folder resource and is
                // false otherwise.
                ddData.Add(new XAttribute(SQLTask + "CleanSubFolders", folderResource == null ? Utility.BoolString(context, false) : Utility.BoolString(context, folderResource.IncludeFirstLevelSubfolders)));
                ddData.Add(new XAttribute(SQLTask + "FileExtension", folderResource == null ? string.Empty : folderResource.FileExtension));
                ddData.Add(new XAttribute(SQLTask + "AgeBased", Utility.BoolString(context, node.AgeBased)));
                // DeleteSpecificFile is true exactly when FileResource is a file resource.
                ddData.Add(new XAttribute(SQLTask + "DeleteSpecificFile", fileResource == null ? Utility.BoolString(context, false) : Utility.BoolString(context, true)));
                // For example, OlderThanTimeUnits 2 with TimeUnit.Month writes RemoveOlderThan="2"
                // and TimeUnitsType="2". AgeBased, written above, is copied from the node
                // independently of these two.
                ddData.Add(new XAttribute(SQLTask + "RemoveOlderThan", node.OlderThanTimeUnits));
                ddData.Add(new XAttribute(SQLTask + "TimeUnitsType", timeUnits));
                // Declares the SQLTask prefix so the namespaced attributes serialize with it.
                ddData.Add(new XAttribute(XNamespace.Xmlns + "SQLTask", SQLTask.NamespaceName));

                // The element is wrapped unencoded as the task's object data and the base task is
                // returned.
                sqlTask.ObjectData = new UnencodedXml(ddData);
                return sqlTask;
            }
            finally
            {
                logger.LogEnd();
            }
        }
    }
}
