/*
 * Converts an ADO.NET connection node into an SSIS connection manager model. Translate is the
 * registered entry point: it splits the node into its connection reference and its ADO.NET
 * connection, then hands both to TranslateAdoNetConnection. That method builds the shared base
 * manager and sets CreationName from the provider mapping. It then attaches object-data XML
 * holding the connection string and, in some cases, a retain flag. Last,
 * GenerateConnectionParameters stores a parameter XML fragment for the manager in
 * context.ConnectionParameters, and a log event brackets the whole run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    internal static class AdoNetConnectionTranslator
    {
        /// <summary>
        /// Maps a provider invariant name to the text placed after "ADO.NET:" in CreationName. Some
        /// names map to assembly-qualified connection type names, "SQL" and "OLEDB" map to short
        /// tokens, and any other name returns null so the caller falls back to the raw provider
        /// text. A null name matches no case and also returns null.
        /// </summary>
        private static string TranslateBuiltinProvider(string invariantName)
        {
            switch (invariantName)
            {
                case "System.Data.Odbc":
                    return "System.Data.Odbc.OdbcConnection, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
                case "System.Data.OleDb":
                    // Both "System.Data.OleDb" and "OLEDB" give the token "OLEDB", so either
                    // spelling yields CreationName "ADO.NET:OLEDB".
                    return "OLEDB";
                case "System.Data.OracleClient":
                    return "System.Data.OracleClient.OracleConnection, System.Data.OracleClient, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
                case "System.Data.SqlClient":
                    return "System.Data.SqlClient.SqlConnection, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
                case "SQL":
                    return "SQL";
                case "OLEDB":
                    return "OLEDB";
                case "Ingres.Client":
                    return "Ingres.Client.IngresConnection, Ingres.Client, Version=2.1.0.0, Culture=neutral, PublicKeyToken=363043b363d069c5";
            }

            return null;
        }

        /// <summary>
        /// The attribute registers this method as the translator for AstAdoNetConnectionNode. When
        /// TryMatch cannot pair the node with a reference and an ADO.NET connection, null is
        /// returned and no manager is emitted.
        /// </summary>
        [AstToSsisTranslator(typeof(AstAdoNetConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (ConnectionManagerTranslator.TryMatch(node, out AstConnectionReferenceBaseNode connectionReferenceBaseNode, out AstAdoNetConnectionNode astConnectionNode))
            {
                return TranslateAdoNetConnection(connectionReferenceBaseNode, astConnectionNode, parentItem, context);
            }
            return null;
        }

        public static IConnectionManager TranslateAdoNetConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstAdoNetConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent le = null;
            try
            {
                le = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", nameof(AstAdoNetConnectionNode), node.ScopedName);
                // The base manager comes first because every later step adds properties, object
                // data or parameters to it.
                IConnectionManager ssisConnectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                string provider;

                try
                {
                    // An unmapped provider passes through unchanged, so "MyProvider" gives
                    // CreationName "ADO.NET:MyProvider".
                    provider = TranslateBuiltinProvider(node.Provider) ?? node.Provider;
                }
                catch (Exception nae)
                {
                    // Format index 5 is the first placeholder in the text, so the message starts
                    // with a line break before "Connection String:". Indexes 1 and 3 place line
                    // breaks between the three fields.
                    string message = String.Format(CultureInfo.InvariantCulture,
                                                    "AdoNetConnection node contains an error.{5}Connection String: {0}{1}Provider:{2}{3}Error:{4}",
                                                    node.ConnectionString, Environment.NewLine,
                                                    node.Provider, Environment.NewLine,
                                                    nae.Message, Environment.NewLine);

                    // The error is reported against the node's ConnectionString property, and the
                    // original exception is then rethrown inside
                    // AlreadyReportedValidationException.
                    context.RunnableContext.ValidationReporter.Report(node, "ConnectionString", Severity.Error, ValidationCode.Unknown,
                                    message, "Please check the connection for errors.");

                    throw new AlreadyReportedValidationException(nae);
                }

                ssisConnectionManager.Properties.Add(Utility.CreateProperty(context, ssisConnectionManager, "CreationName", "ADO.NET:" + provider));

                // Capacity 2 matches the most entries this dictionary can receive:
                // ConnectionString and, sometimes, Retain.
                Dictionary<string, object> metadata = new Dictionary<string, object>(2)
                {
                    { "ConnectionString", node.ConnectionString }
                };

                // The retain flag is considered only for a concrete AstConnectionReferenceNode. It
                // is true when either the reference or the connection sets RetainSameConnection.
                if (connectionReferenceBaseNode is AstConnectionReferenceNode connectionReferenceNode)
                {
                    bool retain = connectionReferenceNode.RetainSameConnection;

                    if (node != null)
                    {
                        retain = retain || node.RetainSameConnection;
                    }

                    // Targets older than 2012 always get a Retain entry, even when it is false.
                    // From 2012 on, the entry is written only when retain is true. Example: a 2012
                    // target with both flags false gives metadata holding only ConnectionString.
                    if (context.SsisVersion < SsisVersion.V2012 || retain)
                    {
                        metadata.Add("Retain", retain);
                    }
                }

                ssisConnectionManager.ObjectData = new UnencodedXml(ConnectionManagerTranslator.CreateGenericObjectData("ConnectionManager", metadata, context.SsisVersion));

                // Parameters are generated after ObjectData so they are stored against the
                // finished manager.
                GenerateConnectionParameters(context, node, ssisConnectionManager);

                return ssisConnectionManager;
            }
            finally
            {
                // Runs whether translation returns or throws, so the log event started above is
                // always ended.
                le.LogEnd();
            }
        }

        /// <summary>
        /// Writes each connection property as a parameter element into a fragment-level XmlWriter,
        /// so several sibling elements can sit without a single root. Values are looked up under
        /// either of two key aliases, for example "Server" or "Data Source".
        /// </summary>
        private static void GenerateConnectionParameters(Context context, AstAdoNetConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder builder = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Database", "Initial Catalog" }, node.ConnectionString, out string initialCatalog);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Pwd", "Password" }, node.ConnectionString, out string password);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Server", "Data Source" }, node.ConnectionString, out string serverName);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch<string>(new string[] { "Uid", "User ID" }, node.ConnectionString, out string userName);

                string connectionString = node.ConnectionString;
                // Password and Pwd are cleared from the copied string before it is written as
                // ConnectionString. The password found above is written as its own parameter, the
                // only one with the fourth argument set to true.
                Utility.GetAndClearConnectionStringValue(new string[] { "Pwd", "Password" }, ref connectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ConnectionString", connectionString, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "InitialCatalog", initialCatalog, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "Password", password, true, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "RetainSameConnection", node.RetainSameConnection, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "ServerName", serverName, false, false);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, "UserName", userName, false, false);

                // Stored under the connection manager as key; the indexer replaces any fragment
                // stored earlier for the same manager.
                context.ConnectionParameters[connectionManager] = builder.ToString();
            }
        }
    }
}
