/*
 * Translates a Biml SQL Server DQS connection node into an SSIS connection manager whose creation
 * name is DQS, or DQS: followed by the node's qualifier. The object data is assembled as a string:
 * an InnerObject element holding the server name. For Ssis2017 and later it also holds a target
 * server version code, produced by the private GetTargetServerVersion from the node's own
 * TargetServerVersion. GenerateConnectionParameters then stores a fragment with the connection
 * string and server name in context.ConnectionParameters for the manager.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System;
using System.Text;
using System.Xml;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    /// <summary>
    /// Handles the translations between SSIS connection nodes and BimlConnection nodes.
    /// </summary>
    internal static class SqlServerDqsConnectionTranslator
    {
        [AstToSsisTranslator(typeof(AstSqlServerDqsConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Returns null when TryMatch does not accept the node as a DQS connection.
            if (!ConnectionManagerTranslator.TryMatch<AstSqlServerDqsConnectionNode>(node, out var astConnectionReferenceBaseNode, out var astSqlServerDqsConnectionNode)) return null;

            return TranslateSqlServerDqsConnection(astConnectionReferenceBaseNode, astSqlServerDqsConnectionNode, parentItem, context);
        }

        private static IConnectionManager TranslateSqlServerDqsConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstSqlServerDqsConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Opened before the try so the finally block closes it even if GetTargetServerVersion
            // throws.
            var astLogEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstSqlServerDqsConnectionNode", node.ScopedName);

            try
            {
                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                // A qualifier "X" gives creation name "DQS:X"; a null, empty or whitespace
                // qualifier gives plain "DQS".
                if (!node.Qualifier.IsNullOrWhiteSpace())
                {
                    connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "DQS:" + node.Qualifier));
                }
                else
                {
                    connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "DQS"));
                }
                
                // The markup is assembled as a string and handed to UnencodedXml directly, rather
                // than through an XElement as the other translators do.
                var objectData = "<InnerObject>" +
                                    "<ServerName Type=\"8\" Value=\"" + node.Server + "\" />";

                // The TargetServerVersion element is included only at Ssis2017 or later. Earlier
                // versions get ServerName alone and never call GetTargetServerVersion, so they
                // cannot hit its exception.
                if (context.SsisVersion >= SsisVersion.Ssis2017)
                {
                    objectData += "<TargetServerVersion Type=\"3\" Value=\"" + GetTargetServerVersion(node.TargetServerVersion) + "\" />";
                }

                objectData += "</InnerObject>";

                connectionManager.ObjectData = new UnencodedXml(objectData);

                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                astLogEvent.LogEnd();
            }
        }

        /// <summary>
        /// Takes the node's SqlServerVersion rather than context.SsisVersion, which the other
        /// translators pass to ConnectionManagerTranslator.GetTargetServerVersion. Each listed
        /// version maps to a fixed code; for example, Sql2016 gives "130" and Sql2008R2 gives
        /// "105". Any version not listed throws.
        /// </summary>
        private static string GetTargetServerVersion(SqlServerVersion sqlServerVersion)
        {
            switch (sqlServerVersion)
            {
                case SqlServerVersion.Sql2005:
                    return "90";
                case SqlServerVersion.Sql2008:
                    return "100";
                case SqlServerVersion.Sql2008R2:
                    return "105";
                case SqlServerVersion.Sql2012:
                    return "110";
                case SqlServerVersion.Sql2014:
                    return "120";
                case SqlServerVersion.Sql2016:
                    return "130";
                case SqlServerVersion.Sql2017:
                    return "140";
                default:
                    throw new Exception("The DQS connection does not support a TargetServerVersion of '" + sqlServerVersion.ToString() + "'.");
            }
        }

        private static void GenerateConnectionParameters(Context context, AstSqlServerDqsConnectionNode node, IConnectionManager connectionManager)
        {
            var backingStream = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(backingStream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // Only the connection string and server name are written; this fragment has no
                // target server version parameter.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ServerName", node.Server);

                // The fragment is keyed by the connection manager, so any earlier fragment for it
                // is replaced.
                context.ConnectionParameters[connectionManager] = backingStream.ToString();
            }
        }
    }
}
