/*
 * Converts a Biml check database integrity task node into an SSIS executable whose object data is
 * a SqlTaskData element. Every attribute is qualified by the SQL task namespace, and an xmlns
 * declaration binds that namespace to the SQLTask prefix. Targets older than SSIS 2012 also get a
 * block of Execute SQL settings. Database selection attributes are written by
 * MaintenancePlanTranslatorUtility into the same element before the remaining task settings.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    using System.Xml.Linq;
    using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Task;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Utility.Xml;

    /// <summary>
    /// SSIS CheckDatabaseIntegrityTranslator
    /// </summary>
    internal static class CheckDatabaseIntegrityTranslator
    {
        /// <summary>
        /// Translate a check database integrity task node to SSIS
        /// </summary>
        [AstToSsisTranslator(typeof(AstCheckDatabaseIntegrityTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, IR.Context context)
        {
            // Overload resolution picks the typed Translate below, because t has the more specific
            // node type, so this does not recurse.
            if (node is AstCheckDatabaseIntegrityTaskNode t)
            {
                return CheckDatabaseIntegrityTranslator.Translate(t, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Translation method
        /// </summary>
        public static IExecutable Translate(AstCheckDatabaseIntegrityTaskNode node, IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent logEvent = null;

            try
            {
                // This call passes its log details as one string array instead of separate
                // arguments.
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new string[] { "AstCheckDatabaseIntegrityTaskNode", node.ScopedName });

                IExecutable ssisTask = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                // A plain string converts implicitly to XNamespace, and combining it with a local
                // name gives the qualified attribute names used below.
                XNamespace sqlTaskNamespace = "www.microsoft.com/sqlserver/dts/tasks/sqltask";
                XElement task = new XElement(sqlTaskNamespace + "SqlTaskData");

                task.Add(new XAttribute(sqlTaskNamespace + "Connection", Utility.LookupConnection(context, parentItem, (node.Connection).Name)));

                // Before SSIS 2012 the task data also carries the Execute SQL task settings: a
                // zero timeout, an empty direct-input statement and no result set.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012)
                {
                    task.Add(new XAttribute(sqlTaskNamespace + "TimeOut", 0));
                    task.Add(new XAttribute(sqlTaskNamespace + "IsStoredProc", Utility.BoolString(context, false)));
                    task.Add(new XAttribute(sqlTaskNamespace + "BypassPrepare", Utility.BoolString(context, true)));
                    task.Add(new XAttribute(sqlTaskNamespace + "SqlStmtSourceType", EnumTranslator.ConvertToString(SsisExecuteSqlSqlStatementSourceType.DirectInput)));
                    task.Add(new XAttribute(sqlTaskNamespace + "SqlStatementSource", string.Empty));
                    // XAttribute writes these numbers as their plain decimal text, "0" and "1252".
                    task.Add(new XAttribute(sqlTaskNamespace + "CodePage", 1252));
                    task.Add(new XAttribute(sqlTaskNamespace + "ResultType", EnumTranslator.ConvertToString(SsisExecuteSqlResultSetType.ResultSetType_None)));
                }

                // The helper receives the element and adds the attributes for the chosen selection
                // mode and database list to it.
                MaintenancePlanTranslatorUtility.LowerDatabaseSelections(node, task, node.DatabaseSelectionMode, node.Databases, context);

                task.Add(new XAttribute(sqlTaskNamespace + "ServerVersion", node.ServerVersion));
                task.Add(new XAttribute(sqlTaskNamespace + "ExtendedLogging", Utility.BoolString(context, true)));
                task.Add(new XAttribute(sqlTaskNamespace + "LocalConnectionForLogging", string.Empty));
                // TaskName uses the node's Name, not its ScopedName.
                task.Add(new XAttribute(sqlTaskNamespace + "TaskName", node.Name));

                task.Add(new XAttribute(sqlTaskNamespace + "IgnoreDatabasesInNotOnlineState", Utility.BoolString(context, node.IgnoreDatabasesInNotOnlineState)));
                task.Add(new XAttribute(sqlTaskNamespace + "IncludeIndexes", Utility.BoolString(context, node.IncludeIndexes)));

                // Added last, this declaration makes the namespaced attributes serialize with the
                // SQLTask prefix.
                task.Add(new XAttribute(XNamespace.Xmlns + "SQLTask", sqlTaskNamespace.NamespaceName));

                // The XElement itself is wrapped, not a string.
                ssisTask.ObjectData = new UnencodedXml(task);

                return ssisTask;
            }
            finally
            {
                logEvent.LogEnd();
            }

        }
    }
}
