/*
 * Translates an Azure Data Lake Store connection node into an SSIS connection manager and records
 * its connection parameters in the context. Translate is the registered entry point; it hands a
 * matched node to TranslateAzureDataLakeStoreConnection. That method checks the license and the
 * SSIS version, builds the base manager, and adds the CreationName. It then builds ObjectData from
 * generic object data plus a secret element that has been through sensitive-data processing.
 * GenerateConnectionParameters writes the same connection string and secret, with the user, host,
 * tenant and authentication type, as parameter XML keyed by the manager.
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
    internal class AzureDataLakeStoreConnectionTranslator
    {
        /// <summary>
        /// Returns null when TryMatch cannot resolve both the reference node and the Data Lake
        /// Store node, so no connection manager is produced for that node.
        /// </summary>
        [AstToSsisTranslator(typeof(AstAzureDataLakeStoreConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstConnectionReferenceBaseNode connectionReferenceBaseNode;
            AstAzureDataLakeStoreConnectionNode sourceNode;
            if (ConnectionManagerTranslator.TryMatch(node, out connectionReferenceBaseNode, out sourceNode))
            {
                return TranslateAzureDataLakeStoreConnection(connectionReferenceBaseNode, sourceNode, parentItem, context);
            }

            return null;
        }

        public static IConnectionManager TranslateAzureDataLakeStoreConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstAzureDataLakeStoreConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared outside the try so the finally block can end the log entry on every path,
            // including the exceptions thrown below.
            LogEvent dataItem = null;
            try
            {
                dataItem = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstAzureDataLakeStoreConnectionNode", node.ScopedName);
                // Both checks throw before TranslateConnectionBase runs, so an unlicensed build or
                // an SSIS target older than 2014 never creates a connection manager.
                if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("AzureDataLakeStoreConnection", "Use CustomComponent syntax or acquire an upgraded license key.");
                }
                
                if (context.SsisVersion < Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2014)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2014);
                }

                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "AzureDataLake"));

                var connectionProperties = new Dictionary<string, object>(2)
                {
                    { "ConnectionString", node.RenderedConnectionString }
                };

                // The secret depends on authentication: ServicePrincipal takes SecretKey and
                // UsernamePassword takes Password. Any other value leaves an empty string, which
                // is still written to ObjectData and to the parameters.
                var secretKey = string.Empty;
                if (node.Authentication == AzureDataLakeStoreAuthentication.ServicePrincipal)
                {
                    secretKey = node.SecretKey;
                }

                if (node.Authentication == AzureDataLakeStoreAuthentication.UsernamePassword)
                {
                    secretKey = node.Password;
                }

                var objectData = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("HadoopConnectionManager", connectionProperties, string.Empty, null, context.SsisVersion, false));
                // The element is qualified with the same namespace string that the generic object
                // data uses for its elements.
                var secretElement = new XElement(XName.Get("WebHdfsPassWord", "www.microsoft.com/SqlServer/Dts"), secretKey);
                objectData.Add(secretElement);

                // XElement.ReplaceWith needs the element to have a parent, which is why it is
                // added to objectData first; whatever ProcessSensitiveData returns takes its place
                // in the tree.
                secretElement.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, secretElement));

                // Wrapped only after the replacement, so the stored ObjectData holds the processed
                // secret element, not the raw one.
                connectionManager.ObjectData = new UnencodedXml(objectData);

                // The raw secretKey string is passed on, not the processed element, and is written
                // below with isSensitive set.
                GenerateConnectionParameters(context, node, connectionManager, secretKey);

                return connectionManager;
            }
            finally
            {
                dataItem.LogEnd();
            }
        }

        /// <summary>
        /// Each call writes one parameter to a writer at fragment conformance, which allows several
        /// top-level elements in one string. The text is stored in context.ConnectionParameters
        /// under this connection manager, replacing any earlier entry for the same manager.
        /// </summary>
        private static void GenerateConnectionParameters(Context context, AstAzureDataLakeStoreConnectionNode node, IConnectionManager connectionManager, string password)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb, new System.Xml.XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionName", string.Empty);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "HdfsUserName", node.Username);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "TargetServerVersion", ConnectionManagerTranslator.GetTargetServerVersion(context.SsisVersion));
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsAuthType", node.Authentication);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsDomain", node.Tenant);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsHostName", node.Host);
                // Of these parameters, only the secret is flagged sensitive.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsPassword", password, isSensitive: true);

                context.ConnectionParameters[connectionManager] = sb.ToString();
            }
        }
    }
}
