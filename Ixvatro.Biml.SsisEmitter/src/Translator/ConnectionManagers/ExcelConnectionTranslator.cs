/*
 * Translates an Excel OLE DB connection node into an SSIS connection manager with creation name
 * EXCEL. Translate is the registered entry point: it splits the incoming node into its connection
 * reference and typed Excel node and hands both to TranslateExcelConnection. That method builds
 * the shared base, adds the ObjectData XML and then calls GenerateConnectionParameters. That last
 * step reads keys out of the node's connection string and stores a parameter XML fragment in
 * context.ConnectionParameters, keyed by the connection manager. Each translation is wrapped in a
 * log event that is closed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Logging;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    static class ExcelConnectionTranslator
    {
        /// <summary>
        /// This plug-in handles the translation of AstExcelOleDbConnectionNodes.
        /// </summary>
        /// <param name="node">
        /// The current element for which SSIS is to be generated.
        /// </param>
        /// <param name="parentItem">
        /// The current element's Framework parent.
        /// </param>
        /// <param name="context">
        /// Provides additional runtime information
        /// including event handling and executable tracking.
        /// </param>
        /// <returns>
        /// The translated connection manager, or null if the node does not match.
        /// </returns>
        [AstToSsisTranslator(typeof(AstExcelOleDbConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstConnectionReferenceBaseNode connectionReferenceBaseNode;
            AstExcelOleDbConnectionNode typedNode;

            // When TryMatch reports no match, null is returned and nothing is built or logged, so
            // the node is left for another translator.
            if (ConnectionManagerTranslator.TryMatch(node, out connectionReferenceBaseNode, out typedNode))
            {
                return TranslateExcelConnection(connectionReferenceBaseNode, typedNode, parentItem, context);
            }
            return null;
        }

        static IConnectionManager TranslateExcelConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstExcelOleDbConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;

            try
            {
                // The log event is started inside the try so that LogEnd in the finally block runs
                // both on the normal return and when a later step throws.
                logEvent = LoggingManager.TryDefaultLogStart(false, @"Emit SSIS Connection Manager", new[] { @"AstExcelOleDbConnectionNode", node.ScopedName });

                // The shared base settings come first; the Excel-specific CreationName, ObjectData
                // and parameters are layered onto the returned manager afterwards.
                IConnectionManager connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                // CreationName
                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, @"CreationName", @"EXCEL"));

                // Capacity two covers ConnectionString plus the optional Retain entry; ObjectData
                // takes node.ConnectionString as written, without the Password/Pwd step that
                // GenerateConnectionParameters applies.
                Dictionary<string, object> objectData = new Dictionary<string, object>(2)
                {
                    { @"ConnectionString", node.ConnectionString }
                };
                // Retain is only considered when the reference is an AstConnectionReferenceNode;
                // any other reference kind never gets a Retain entry.
                AstConnectionReferenceNode connectionReferenceNode = connectionReferenceBaseNode as AstConnectionReferenceNode;
                if (connectionReferenceNode != null)
                {
                    bool retainSameConnection = connectionReferenceNode.RetainSameConnection;
                    if (node != null)
                    {
                        // The reference flag and the node flag are ORed, so either one being true
                        // turns retention on.
                        retainSameConnection = retainSameConnection || node.RetainSameConnection;
                    }
                    // Before SSIS 2012 Retain is always written, true or false; from 2012 on it is
                    // written only when true, so a 2012 target with both flags false gets only
                    // ConnectionString.
                    if (context.SsisVersion < SsisVersion.Ssis2012 || retainSameConnection)
                    {
                        objectData.Add(@"Retain", retainSameConnection);
                    }
                }

                connectionManager.ObjectData = new UnencodedXml(ConnectionManagerTranslator.CreateGenericObjectData(@"ConnectionManager", objectData, context.SsisVersion));

                // Parameters are generated after ObjectData and stored on the context rather than
                // on the manager itself.
                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        static void GenerateConnectionParameters(Context context, AstExcelOleDbConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder parameterContent = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(parameterContent, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                string excelExtendedProperties;
                // Each lookup takes a list of alternative key spellings, so for example Data
                // Source or Server both feed one value.
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(new[] { "Extended Properties" }, node.ConnectionString, out excelExtendedProperties);
                string initialCatalogOrDatabase;
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(new[] { "Initial Catalog", "Database" }, node.ConnectionString, out initialCatalogOrDatabase);
                string passwordOrPwd;
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(new[] { "Password", "Pwd" }, node.ConnectionString, out passwordOrPwd);
                string dataSourceOrServer;
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(new[] { "Data Source", "Server" }, node.ConnectionString, out dataSourceOrServer);
                string userIdOrUid;
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(new[] { "User ID", "Uid" }, node.ConnectionString, out userIdOrUid);

                // True only when the whole Extended Properties value equals HDR=Yes ignoring case,
                // so hdr=yes gives true, while a missing value gives false.
                bool firstRowHasColumnName = excelExtendedProperties != null && String.Compare(excelExtendedProperties, "HDR=Yes", StringComparison.OrdinalIgnoreCase) == 0;

                // A local copy is passed by ref so the Password/Pwd handling changes only the
                // string written as the ConnectionString parameter, and node.ConnectionString
                // stays as it was.
                string connectionString = node.ConnectionString;
                Utility.GetAndClearConnectionStringValue(new[] { @"Password", @"Pwd" }, ref connectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"ConnectionString", connectionString);
                // The data source value is written twice, as ExcelFilePath here and as ServerName
                // below.
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"ExcelFilePath", dataSourceOrServer);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"FirstRowHasColumnName", firstRowHasColumnName);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"InitialCatalog", initialCatalogOrDatabase);
                // Password is the only parameter passed the extra true argument.
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"Password", passwordOrPwd, true);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"RetainSameConnection", node.RetainSameConnection);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"ServerName", dataSourceOrServer);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"UserName", userIdOrUid);

                // Indexer assignment replaces any fragment already stored for this manager rather
                // than adding a second one.
                context.ConnectionParameters[connectionManager] = parameterContent.ToString();
            }
        }
    }
}
