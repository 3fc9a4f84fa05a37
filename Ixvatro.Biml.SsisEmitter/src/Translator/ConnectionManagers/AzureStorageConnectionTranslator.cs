/*
 * Translates an Azure Storage connection node into an SSIS connection manager and records its
 * connection parameters in the context. Translate matches the node and calls
 * TranslateAzureStorageConnection. That method checks the license and the SSIS version, builds the
 * base manager with the CreationName "AzureStorage", and builds ObjectData from generic object
 * data plus an AccountKey element that has been through sensitive-data processing.
 * GenerateConnectionParameters then writes the account, endpoint suffix, development-storage and
 * HTTPS flags, connection string and key as parameter XML keyed by the manager.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    internal class AzureStorageConnectionTranslator
    {
        /// <summary>
        /// Returns null when TryMatch cannot resolve both the reference node and the Azure Storage
        /// node, so that node gets no connection manager.
        /// </summary>
        [AstToSsisTranslator(typeof(AstAzureStorageConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstConnectionReferenceBaseNode connectionReferenceBaseNode;
            AstAzureStorageConnectionNode sourceNode;
            if (ConnectionManagerTranslator.TryMatch(node, out connectionReferenceBaseNode, out sourceNode))
            {
                return TranslateAzureStorageConnection(connectionReferenceBaseNode, sourceNode, parentItem, context);
            }

            return null;
        }

        public static IConnectionManager TranslateAzureStorageConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstAzureStorageConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Kept outside the try so the finally block can close the log entry after a successful
            // return or after either exception below.
            LogEvent dataItem = null;
            try
            {
                dataItem = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstAzureStorageConnectionNode", node.ScopedName);
                // A failing license or version check throws before TranslateConnectionBase runs,
                // so no connection manager is built. The version check rejects any target older
                // than SSIS 2014.
                if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("AzureStorageConnection", "Use CustomComponent syntax or acquire an upgraded license key.");
                }
                
                if (context.SsisVersion < Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2014)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2014);
                }
                
                // The base manager comes from the reference node. Only the CreationName property
                // and ObjectData added here are specific to Azure Storage.
                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "AzureStorage"));

                var connectionProperties = new Dictionary<string, object>(2)
                {
                    { "ConnectionString", node.RenderedConnectionString }
                };
                
                var objectData = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("AzureStorageConnectionManager", connectionProperties, string.Empty, null, context.SsisVersion, false));
                // The element is created with a plain local name, and node.AccountKey becomes its
                // text content.
                var secretElement = new XElement("AccountKey", node.AccountKey);
                objectData.Add(secretElement);

                // The element must already sit inside objectData, because XElement.ReplaceWith
                // requires a parent. The result of ProcessSensitiveData takes its place.
                secretElement.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, secretElement));

                // Assigned only after the replacement, so ObjectData holds the processed key
                // element.
                connectionManager.ObjectData = new UnencodedXml(objectData);

                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                dataItem.LogEnd();
            }
        }

        /// <summary>
        /// Writes each parameter into a fragment-level XmlWriter, so several top-level elements can
        /// share one string. The text is stored in context.ConnectionParameters for this connection
        /// manager, replacing any earlier value for it.
        /// </summary>
        private static void GenerateConnectionParameters(Context context, AstAzureStorageConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb, new System.Xml.XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // The key is written as a sensitive parameter; a key that is not given has no value.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "AccountKey", node.AccountKey, isSensitive: true);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "AccountName", node.Account);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "TargetServerVersion", ConnectionManagerTranslator.GetTargetServerVersion(context.SsisVersion));
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "EndpointSuffix", node.StorageDomain);
                // UseDeveloperStorage and UseHttps are passed through as the node's own values; no
                // default is applied here.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "UseDevelopmentStorage", node.UseDeveloperStorage);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "UseHttps", node.UseHttps);
                
                context.ConnectionParameters[connectionManager] = sb.ToString();
            }
        }
    }
}
