/*
 * Translates an OLE DB connection node into an SSIS connection manager with creation name OLEDB.
 * The registered Translate matches the node and passes it to TranslateOleDbConnection. That method
 * pulls the Password/Pwd value out of the connection string and builds ObjectData from the
 * resulting string and an optional Retain flag. It then appends a separate password element that
 * goes through sensitive-data processing. GenerateConnectionParameters then reads catalog,
 * password, data source and user keys and stores a parameter fragment in
 * context.ConnectionParameters keyed by the manager.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    static class OleDbConnectionTranslator
    {
        /// <summary>
        /// Registered for AstOleDbConnectionNode; returns null when TryMatch finds no match, so no
        /// manager is built.
        /// </summary>
        [AstToSsisTranslator(typeof(AstOleDbConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstConnectionReferenceBaseNode connectionReferenceBaseNode;
            AstOleDbConnectionNode typedNode;

            if (ConnectionManagerTranslator.TryMatch(node, out connectionReferenceBaseNode, out typedNode))
            {
                return TranslateOleDbConnection(connectionReferenceBaseNode, typedNode, parentItem, context);
            }
            return null;
        }

        static IConnectionManager TranslateOleDbConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstOleDbConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;

            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, @"Emit SSIS Connection Manager", new[] { @"AstOleDbConnectionNode", node.ScopedName });

                IConnectionManager connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                // CreationName
                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, @"CreationName", @"OLEDB"));

                string connectionString = node.ConnectionString;
                // The returned value becomes the password element below, and the string left in
                // connectionString after the call is what goes into ObjectData.
                object password = Utility.GetAndClearConnectionStringValue(new[] { @"Password", @"Pwd" }, ref connectionString);

                Dictionary<string, object> objectData = new Dictionary<string, object>(2)
                {
                    { @"ConnectionString", connectionString }
                };
                AstConnectionReferenceNode connectionReferenceNode = connectionReferenceBaseNode as AstConnectionReferenceNode;
                if (connectionReferenceNode != null)
                {
                    bool retainSameConnection = connectionReferenceNode.RetainSameConnection;
                    if (node != null)
                    {
                        retainSameConnection = retainSameConnection || node.RetainSameConnection;
                    }
                    // The two flags are ORed first; Retain is then always written before SSIS 2012
                    // and only when true from 2012 on.
                    if (context.SsisVersion < SsisVersion.Ssis2012 || retainSameConnection)
                    {
                        objectData.Add(@"Retain", retainSameConnection);
                    }
                }

                // The generic ObjectData string is parsed into an XElement so the password element
                // can be appended to it.
                XElement oleDbConnection = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData(@"ConnectionManager", objectData, context.SsisVersion));
                // With no password found, ObjectData holds only ConnectionString and the optional
                // Retain.
                if (password != null)
                {
                    XElement xmlPassword = new XElement(@"{www.microsoft.com/SqlServer/Dts}Password", new XAttribute(@"{www.microsoft.com/SqlServer/Dts}Name", @"Password"), password ?? String.Empty);
                    // The element is added before ReplaceWith because XNode.ReplaceWith throws
                    // when the node has no parent; the replacement is whatever
                    // ProcessSensitiveData returns for this reference.
                    oleDbConnection.Add(xmlPassword);
                    xmlPassword.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, xmlPassword));
                }

                connectionManager.ObjectData = new UnencodedXml(oleDbConnection);

                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        static void GenerateConnectionParameters(Context context, AstOleDbConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder parameterContent = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(parameterContent, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                string initialCatalog;
                // Each lookup here uses a single key name, and all of them read
                // node.ConnectionString rather than the local copy.
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(@"Initial Catalog", node.ConnectionString, out initialCatalog);
                string password;
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(@"Password", node.ConnectionString, out password);
                string dataSource;
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(@"Data Source", node.ConnectionString, out dataSource);
                string userId;
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch(@"User ID", node.ConnectionString, out userId);

                string connectionString = node.ConnectionString;
                // Works on a local copy so node.ConnectionString is unchanged; the
                // ConnectionString parameter gets the string after Password/Pwd handling, while
                // Password is written as its own parameter.
                Utility.GetAndClearConnectionStringValue(new[] { @"Password", @"Pwd" }, ref connectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"ConnectionString", connectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"InitialCatalog", initialCatalog);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"Password", password, true);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"RetainSameConnection", node.RetainSameConnection);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"ServerName", dataSource);
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"UserName", userId);

                // Indexer assignment replaces any fragment already stored for this manager.
                context.ConnectionParameters[connectionManager] = parameterContent.ToString();
            }
        }
    }
}
