/*
 * Converts an Analysis Services connection node into an SSIS connection manager model, following
 * the same steps as the ADO.NET translator. CreationName is looked up in the version resource by
 * the connection's type name, not taken from a provider. The object data and the ConnectionString
 * parameter use the rendered connection string. The catalog, password, server and user values are
 * parsed from the unrendered ConnectionString under a single key name each.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    internal static class AnalysisServicesTranslator
    {
        /// <summary>
        /// Registers this method for AstAnalysisServicesConnectionNode. It returns null when
        /// TryMatch cannot pair the node with a reference and an Analysis Services connection.
        /// </summary>
        [AstToSsisTranslator(typeof(AstAnalysisServicesConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (ConnectionManagerTranslator.TryMatch(node, out AstConnectionReferenceBaseNode connectionReferenceBaseNode, out AstAnalysisServicesConnectionNode astConnectionNode))
            {
                return TranslateAnalysisServicesConnection(connectionReferenceBaseNode, astConnectionNode, parentItem, context);
            }

            return null;
        }

        public static IConnectionManager TranslateAnalysisServicesConnection(AstConnectionReferenceBaseNode node, AstAnalysisServicesConnectionNode connectionNode, IFrameworkItem parentItem, Context context)
        {
            LogEvent le = null;
            try
            {
                // The log label is "Emit SSIS Component", whereas the ADO.NET translator uses
                // "Emit SSIS Connection Manager".
                le = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", nameof(AstAnalysisServicesConnectionNode), connectionNode.ScopedName);
                IConnectionManager ssisConnectionManager = ConnectionManagerTranslator.TranslateConnectionBase(node, parentItem, context);

                // The resource key is the runtime type name of the referenced connection, so the
                // CreationName text comes from the resource set for the target SSIS version.
                ssisConnectionManager.Properties.Add(Utility.CreateProperty(context, ssisConnectionManager, "CreationName", context.VersionResource.GetString(node.Connection.GetType().Name)));

                // The object data carries RenderedConnectionString, not the raw ConnectionString.
                Dictionary<string, object> metadata = new Dictionary<string, object>(2)
                {
                    { "ConnectionString", connectionNode.RenderedConnectionString }
                };

                if (node is AstConnectionReferenceNode connectionReferenceNode)
                {
                    bool retain = connectionReferenceNode.RetainSameConnection;

                    if (connectionNode != null)
                    {
                        retain = retain || connectionNode.RetainSameConnection;
                    }

                    // Same rule as for ADO.NET: before 2012 Retain is always written, and from
                    // 2012 on only when it is true.
                    if (context.SsisVersion < SsisVersion.V2012 || retain)
                    {
                        metadata.Add("Retain", retain);
                    }
                }

                ssisConnectionManager.ObjectData = new UnencodedXml(ConnectionManagerTranslator.CreateGenericObjectData("ConnectionManager", metadata, context.SsisVersion));

                // Parameters are generated last so they are keyed to the finished manager.
                GenerateConnectionParameters(context, connectionNode, ssisConnectionManager);

                return ssisConnectionManager;
            }
            finally
            {
                le.LogEnd();
            }
        }

        private static void GenerateConnectionParameters(Context context, AstAnalysisServicesConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder builder = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // Each lookup uses one key name with no aliases, so keys such as "Pwd", "Server"
                // or "Uid" are not found here. The values come from ConnectionString, not the
                // rendered string.
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Initial Catalog", node.ConnectionString, out string initialCatalog);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Password", node.ConnectionString, out string password);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("Data Source", node.ConnectionString, out string serverName);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>("User ID", node.ConnectionString, out string userName);

                // The ConnectionString parameter is built from the rendered string, with only the
                // "Password" key cleared from it.
                string connectionString = node.RenderedConnectionString;
                Utility.GetAndClearConnectionStringValue(new string[] { "Password" }, ref connectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ConnectionString", connectionString, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "InitialCatalog", initialCatalog, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Password", password, true, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "RetainSameConnection", node.RetainSameConnection, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ServerName", serverName, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "UserName", userName, false, false);

                // The indexer replaces any fragment stored earlier for the same manager.
                context.ConnectionParameters[connectionManager] = builder.ToString();
            }
        }
    }
}
