/*
 * Builds the SSIS executable for a Biml Execute SQL Server Agent Job task node. The untyped
 * Translate is the entry registered for this node type through AstToSsisTranslator. It casts the
 * node and forwards it to the typed overload. That overload lets
 * ExecutableTranslator.TranslateTaskNode create the base task, then attaches a SqlTaskData element
 * as its object data. The attributes on that element depend on whether the target SSIS version is
 * below Sql2012.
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

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    static class ExecuteSqlServerAgentJobTranslator
    {
        /// <summary>
        /// Namespace for every SqlTaskData attribute. The typed Translate also declares it on the
        /// element under the prefix SQLTask.
        /// </summary>
        private static readonly XNamespace SQLTask = "www.microsoft.com/sqlserver/dts/tasks/sqltask";

        [AstToSsisTranslator(typeof(AstExecuteSqlServerAgentJobTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // A node of any other type yields null instead of an exception.
            var executeSqlAgentTaskNode = node as AstExecuteSqlServerAgentJobTaskNode;
            return executeSqlAgentTaskNode != null ? Translate(executeSqlAgentTaskNode, parentItem, context) : null;
        }

        public static IExecutable Translate(AstExecuteSqlServerAgentJobTaskNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared outside the try so the finally block can end the log event on both the
            // return path and the exception path.
            LogEvent logger = null;
            try
            {
                logger = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new[] { "AstExecuteSqlServerAgentJobTaskNode", node.ScopedName });
                // The base task comes from the shared task translator; this method only adds the
                // task-specific object data to it.
                var sqlTask = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                var ddData = new XElement(SQLTask + "SqlTaskData");

                // For targets below Sql2012, Connection is written whatever the node holds, and
                // LookupConnection runs even on an empty name. From Sql2012 on, the attribute
                // appears only when the node names a connection.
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
                // The node's AgentJob value is written as the job identifier.
                ddData.Add(new XAttribute(SQLTask + "AgentJobID", node.AgentJob));
                // Declaring the prefix on the element makes the namespaced attributes serialize as
                // SQLTask:Name.
                ddData.Add(new XAttribute(XNamespace.Xmlns + "SQLTask", SQLTask.NamespaceName));

                // The element is wrapped unencoded and becomes the task's object data; nothing
                // else on the base task is changed here.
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
