/*
 * Builds the SSIS executable for a Biml History Cleanup task node. The registered untyped
 * Translate casts the node and forwards it to the typed overload. That overload takes the base
 * task from ExecutableTranslator.TranslateTaskNode and maps the node's TimeUnit to an integer
 * code. It then writes a SqlTaskData element with the connection, the history types to remove and
 * the age limit. Targets below Sql2012 also get fixed Execute SQL settings, and from Sql2012 on
 * the connection is written only when named.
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
using Ixvatro.Languages.Biml.Constraint;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    static class HistoryCleanupTranslator
    {
        /// <summary>
        /// Namespace for every SqlTaskData attribute, also declared on the element under the prefix
        /// SQLTask.
        /// </summary>
        private static readonly XNamespace SQLTask = "www.microsoft.com/sqlserver/dts/tasks/sqltask";

        [AstToSsisTranslator(typeof(AstHistoryCleanupTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            var historyCleanupTask = node as AstHistoryCleanupTaskNode;
            // Any other node type yields null rather than an exception.
            return historyCleanupTask != null ? Translate(historyCleanupTask, parentItem, context) : null;
        }

        public static IExecutable Translate(AstHistoryCleanupTaskNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared before the try so the finally block can close the log event on every exit
            // path.
            LogEvent logger = null;
            try
            {
                logger = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new[] { "AstHistoryCleanupTaskNode", node.ScopedName });
                var sqlTask = ExecutableTranslator.TranslateTaskNode
                    (node, parentItem, context);

                // Holds the integer code written to TimeUnitsType below. Hour maps to 5, Day to 0,
                // Week to 1, Month to 2 and Year to 3.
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
                    // Any other TimeUnit falls back to 0, the same code as Day, and reports a
                    // warning instead of throwing. Translation therefore continues and still
                    // produces a task.
                    default:
                        timeUnits = 0;
                        // Uses the reporter overload that takes a severity, a format string and
                        // its arguments.
                        context.RunnableContext.ValidationReporter.Report
                            (Severity.Warning,
                            "Time Units of {0} are not supported",
                            node.OlderThanTimeUnitType
                            );
                        break;
                }

                var ddData = new XElement(SQLTask + "SqlTaskData");
                // Before Sql2012 the connection is always resolved and written, even for an empty
                // name. From Sql2012 on it is written only when the node names one.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012 || 
                    !String.IsNullOrEmpty(node.Connection.Name))
                {
                    ddData.Add(new XAttribute(SQLTask + "Connection", 
                        Utility.LookupConnection(context, parentItem, node.Connection.Name)));                
                }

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

                ddData.Add(new XAttribute(SQLTask + "ServerVersion", node.ServerVersion));
                ddData.Add(new XAttribute(SQLTask + "ExtendedLogging", Utility.BoolString(context, true)));
                ddData.Add(new XAttribute(SQLTask + "LocalConnectionForLogging", string.Empty));
                ddData.Add(new XAttribute(SQLTask + "TaskName", node.Name));
                ddData.Add(new XAttribute(SQLTask + "IgnoreDatabasesInNotOnlineState", Utility.BoolString(context, false)));
                // These three flags pick which kinds of history are removed. Each is copied from
                // the node through BoolString, so its text follows the context.
                ddData.Add(new XAttribute(SQLTask + "RemoveBackupRestoreHistory", Utility.BoolString(context, node.RemoveBackupRestoreHistory)));
                ddData.Add(new XAttribute(SQLTask + "RemoveAgentHistory", Utility.BoolString(context, node.RemoveSqlAgentHistory)));
                ddData.Add(new XAttribute(SQLTask + "RemoveDbMaintHistory", Utility.BoolString(context, node.RemoveDBMaintenanceHistory)));
                // RemoveOlderThan and TimeUnitsType together give the age limit. For example,
                // OlderThanTimeUnits 4 with TimeUnit.Week writes RemoveOlderThan="4" and
                // TimeUnitsType="1".
                ddData.Add(new XAttribute(SQLTask + "RemoveOlderThan", node.OlderThanTimeUnits));
                ddData.Add(new XAttribute(SQLTask + "TimeUnitsType", timeUnits));
                // Declares the SQLTask prefix so the namespaced attributes serialize with it.
                ddData.Add(new XAttribute(XNamespace.Xmlns + "SQLTask", SQLTask.NamespaceName));

                // The element is wrapped unencoded and becomes the task's object data.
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
