using DbType = System.Data.DbType;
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
    /// <summary>
    /// Builds the Execute SQL task: the connection it runs on, where its statement comes from
    /// (written in place, a variable or a file connection) and the variables bound to its
    /// parameters.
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

                // The statement is the text written in place, the qualified name of the variable
                // that holds it or the id of the file connection that reads it. The storage kinds
                // are matched by name, as the two enumerations number them differently.
                TaskResourceConfiguration statement = TaskResourceTranslator.ToTaskSource(context, node.SqlCommand, sqlTask);
                var sourceType = EnumTranslator.Convert<Model.ResourceStorageType, SsisExecuteSqlSqlStatementSourceType>(statement.ResourceType);

                // The statement type flags and the result type are written only for targets
                // before SQL Server 2012, as for the single T-SQL statement task; from 2012 on the
                // source type is written only when it is not the default DirectInput.
                if (context.SsisVersion < Utility.TargetSqlServer.Sql2012)
                {
                    taskData.Add(new XAttribute(SQLTask + "IsStoredProc", Utility.BoolString(context, false)));
                    taskData.Add(new XAttribute(SQLTask + "BypassPrepare", Utility.BoolString(context, true)));
                    taskData.Add(new XAttribute(SQLTask + "SqlStmtSourceType", EnumTranslator.ConvertToString(sourceType)));
                    taskData.Add(new XAttribute(SQLTask + "ResultType", EnumTranslator.ConvertToString(SsisExecuteSqlResultSetType.ResultSetType_None)));
                }
                else if (sourceType != SsisExecuteSqlSqlStatementSourceType.DirectInput)
                {
                    taskData.Add(new XAttribute(SQLTask + "SqlStmtSourceType", EnumTranslator.ConvertToString(sourceType)));
                }

                taskData.Add(new XAttribute(SQLTask + "SqlStatementSource", statement.ResourceValue ?? string.Empty));
                taskData.Add(new XAttribute(XNamespace.Xmlns + "SQLTask", SQLTask.NamespaceName));

                foreach (AstExecuteSqlParameterNode parameter in node.Parameters)
                {
                    taskData.Add(new XElement(SQLTask + "ParameterBinding",
                        new XAttribute(SQLTask + "ParameterName", parameter.Name ?? string.Empty),
                        new XAttribute(SQLTask + "DtsVariableName", ToDtsVariableName(parameter.VariableName)),
                        new XAttribute(SQLTask + "ParameterDirection", EnumTranslator.ConvertToString(ToSsisDirection(parameter.Direction))),
                        new XAttribute(SQLTask + "DataType", ToBindingDataType(parameter.DataType, node.Connection)),
                        new XAttribute(SQLTask + "ParameterSize", parameter.Length)));
                }

                sqlTask.ObjectData = new UnencodedXml(taskData);
                return sqlTask;
            }
            finally
            {
                logger.LogEnd();
            }
        }

        /// <summary>
        /// Biml names the variable as Namespace.Name (User.RowCount); SSIS binds User::RowCount.
        /// A name already written with "::" or without a namespace is kept.
        /// </summary>
        private static string ToDtsVariableName(string variableName)
        {
            int dot = variableName == null ? -1 : variableName.IndexOf('.');
            return dot < 0 || variableName.Contains("::") ? variableName ?? string.Empty : variableName.Substring(0, dot) + "::" + variableName.Substring(dot + 1);
        }

        /// <summary>
        /// SSIS has no InputOutput binding: an Output binding passes the variable's value in and
        /// reads it back.
        /// </summary>
        private static SsisExecuteSqlParameterDirection ToSsisDirection(ParameterDirection direction)
        {
            switch (direction)
            {
                case ParameterDirection.Output:
                case ParameterDirection.InputOutput:
                    return SsisExecuteSqlParameterDirection.Output;
                case ParameterDirection.ReturnValue:
                    return SsisExecuteSqlParameterDirection.ReturnValue;
                default:
                    return SsisExecuteSqlParameterDirection.Input;
            }
        }

        /// <summary>
        /// The parameter type as the connection's provider numbers it: the DbType value on an
        /// ADO.NET connection, otherwise the OLE DB type, which SSIS data types share (for example
        /// Int32 is 3 and String is 130).
        /// </summary>
        private static int ToBindingDataType(DbType dataType, AstConnectionBaseNode connection)
        {
            return connection is AstAdoNetConnectionNode ? (int)dataType : (int)Utility.ConvertToSsisDataType(dataType);
        }
    }
}
