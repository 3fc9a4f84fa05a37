/*
 * Builds the SSIS executable for a Biml Execute T-SQL Statement task node. The registered untyped
 * Translate casts the node and forwards it to TranslateAstUpdateStatisticsTask. That method takes
 * the base task from ExecutableTranslator.TranslateTaskNode and attaches a SqlTaskData element
 * holding the node's connection, timeout and SQL statement. Targets below Sql2012 also get fixed
 * Execute SQL settings, split into two blocks around the statement so the attributes come out in
 * that order.
 */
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

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    static class ExecuteTsqlStatementTranslator
    {
        /// <summary>
        /// Namespace for every SqlTaskData attribute, also declared on the element under the prefix
        /// SQLTask.
        /// </summary>
        private static readonly XNamespace SQLTask = "www.microsoft.com/sqlserver/dts/tasks/sqltask";

        [AstToSsisTranslator(typeof(AstExecuteTSqlStatementTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            var executeTsqlTaskNode = node as AstExecuteTSqlStatementTaskNode;
            // Any node that is not an AstExecuteTSqlStatementTaskNode yields null.
            return executeTsqlTaskNode != null ? TranslateAstUpdateStatisticsTask(executeTsqlTaskNode, parentItem, context) : null;
        }

        public static IExecutable TranslateAstUpdateStatisticsTask(AstExecuteTSqlStatementTaskNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared before the try so the finally block can end the log event whether the
            // method returns or throws.
            LogEvent logger = null;
            try
            {
                logger = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new[] { "AstExecuteTSqlStatementTaskNode", node.ScopedName });
                var sqlTask = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                var ddData = new XElement(SQLTask + "SqlTaskData");
                // Unlike the version checks below, the connection is looked up and written for
                // every target, even when its name is empty.
                ddData.Add(new XAttribute(SQLTask + "Connection", Utility.LookupConnection(context, parentItem, node.Connection.Name)));

                // Before Sql2012 TimeOut is always written, including 0. From Sql2012 on a zero
                // timeout is omitted. For example, Timeout 30 gives TimeOut="30" on any target,
                // while Timeout 0 on Sql2012 writes nothing.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012 || node.Timeout != 0)
                {
                    ddData.Add(new XAttribute(SQLTask + "TimeOut", node.Timeout));                
                }

                // First half of the older-target defaults; it must stay before SqlStatementSource
                // to keep the attribute order.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012)
                {
                    ddData.Add(new XAttribute(SQLTask + "IsStoredProc", Utility.BoolString(context, false)));
                    ddData.Add(new XAttribute(SQLTask + "BypassPrepare", Utility.BoolString(context, true)));
                    ddData.Add(new XAttribute(SQLTask + "SqlStmtSourceType",
                        EnumTranslator.ConvertToString(SsisExecuteSqlSqlStatementSourceType.DirectInput)));
                }

                // The node's statement is written for every target version.
                ddData.Add(new XAttribute(SQLTask + "SqlStatementSource", node.SqlStatement));

                // Second half of the older-target defaults, placed after the statement: code page
                // 1252 and no result set.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012)
                {
                    ddData.Add(new XAttribute(SQLTask + "CodePage", 1252));
                    ddData.Add(new XAttribute(SQLTask + "ResultType", EnumTranslator.ConvertToString(SsisExecuteSqlResultSetType.ResultSetType_None)));
                }

                ddData.Add(new XAttribute(SQLTask + "ServerVersion", node.ServerVersion));
                ddData.Add(new XAttribute(SQLTask + "ExtendedLogging", Utility.BoolString(context, true)));
                ddData.Add(new XAttribute(SQLTask + "LocalConnectionForLogging", string.Empty));
                ddData.Add(new XAttribute(SQLTask + "TaskName", node.Name));
                ddData.Add(new XAttribute(SQLTask + "IgnoreDatabasesInNotOnlineState", Utility.BoolString(context, false)));
                // Declares the SQLTask prefix so the namespaced attributes serialize with it.
                ddData.Add(new XAttribute(XNamespace.Xmlns + "SQLTask", SQLTask.NamespaceName));

                // The element is wrapped unencoded as the task's object data and the task from
                // TranslateTaskNode is returned.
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
