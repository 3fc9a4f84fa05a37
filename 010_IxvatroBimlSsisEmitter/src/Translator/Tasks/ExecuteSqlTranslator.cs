using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    /// <summary>
    /// Builds the Execute SQL task: the connection it runs on and the statement it runs, written
    /// the way the single T-SQL statement task writes them.
    /// </summary>
    static class ExecuteSqlTranslator
    {
        private static readonly XNamespace SQLTask = "www.microsoft.com/sqlserver/dts/tasks/sqltask";

        /// <summary>
        /// This is the entry point registered for the node type. It returns null for any other node
        /// type.
        /// </summary>
        [AstToSsisTranslator(typeof(AstExecuteSqlTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            var executeSqlTaskNode = node as AstExecuteSqlTaskNode;
            return executeSqlTaskNode != null ? TranslateExecuteSqlTask(executeSqlTaskNode, parentItem, context) : null;
        }

        public static IExecutable TranslateExecuteSqlTask(AstExecuteSqlTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logger = null;
            try
            {
                logger = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new[] { "AstExecuteSqlTaskNode", node.ScopedName });
                var sqlTask = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                var taskData = new XElement(SQLTask + "SqlTaskData");
                taskData.Add(new XAttribute(SQLTask + "Connection", Utility.LookupConnection(context, parentItem, node.Connection.Name)));

                // The statement type flags and the result type are written only for targets
                // before SQL Server 2012, as for the single T-SQL statement task.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012)
                {
                    taskData.Add(new XAttribute(SQLTask + "IsStoredProc", Utility.BoolString(context, false)));
                    taskData.Add(new XAttribute(SQLTask + "BypassPrepare", Utility.BoolString(context, true)));
                    taskData.Add(new XAttribute(SQLTask + "SqlStmtSourceType",
                        EnumTranslator.ConvertToString(SsisExecuteSqlSqlStatementSourceType.DirectInput)));
                    taskData.Add(new XAttribute(SQLTask + "ResultType", EnumTranslator.ConvertToString(SsisExecuteSqlResultSetType.ResultSetType_None)));
                }

                // The statement is the DirectInput text of the SQL command.
                var directInput = node.SqlCommand as AstDirectResourceNode;
                taskData.Add(new XAttribute(SQLTask + "SqlStatementSource", directInput?.Body ?? string.Empty));
                taskData.Add(new XAttribute(XNamespace.Xmlns + "SQLTask", SQLTask.NamespaceName));

                sqlTask.ObjectData = new UnencodedXml(taskData);
                return sqlTask;
            }
            finally
            {
                logger.LogEnd();
            }
        }
    }
}
