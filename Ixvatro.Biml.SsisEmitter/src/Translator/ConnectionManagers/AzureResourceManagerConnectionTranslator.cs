/*
 * Translates an Azure Resource Manager connection node into an SSIS connection manager and records
 * its connection parameters in the context. Translate matches the node and passes it to
 * TranslateAzureResourceManagerConnection. That method checks the license and the SSIS version,
 * builds the base manager with its CreationName, and builds ObjectData from generic object data
 * plus an ApplicationKey element that has been through sensitive-data processing.
 * GenerateConnectionParameters then writes the application id, tenant, environment, connection
 * string and key as parameter XML, keyed by the manager.
 */
using System;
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
    internal class AzureResourceManagerConnectionTranslator
    {
        /// <summary>
        /// Returns null when TryMatch cannot resolve both the reference node and the Resource
        /// Manager node.
        /// </summary>
        [AstToSsisTranslator(typeof(AstAzureResourceManagerConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstConnectionReferenceBaseNode connectionReferenceBaseNode;
            AstAzureResourceManagerConnectionNode sourceNode;
            if (ConnectionManagerTranslator.TryMatch(node, out connectionReferenceBaseNode, out sourceNode))
            {
                return TranslateAzureResourceManagerConnection(connectionReferenceBaseNode, sourceNode, parentItem, context);
            }

            return null;
        }

        public static IConnectionManager TranslateAzureResourceManagerConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstAzureResourceManagerConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared before the try so the finally block ends the log entry even when a check
            // below throws.
            LogEvent dataItem = null;
            try
            {
                dataItem = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstAzureResourceManagerConnectionNode", node.ScopedName);
                // The license check runs before the version check, and both run before
                // TranslateConnectionBase, so a rejected node creates no connection manager.
                if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("AzureResourceManagerConnection", "Use CustomComponent syntax or acquire an upgraded license key.");
                }
                
                if (context.SsisVersion < Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2014)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2014);
                }

                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "AzureResourceManager"));

                var connectionProperties = new Dictionary<string, object>(2)
                {
                    { "ConnectionString", node.RenderedConnectionString }
                };
                
                var objectData = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("AzureResourceManagerConnectionManager", connectionProperties, string.Empty, null, context.SsisVersion, false));
                // The key always comes from node.ApplicationKey; unlike the Data Lake translator,
                // nothing here depends on an authentication mode.
                var secretElement = new XElement(XName.Get("ApplicationKey", "www.microsoft.com/SqlServer/Dts"), node.ApplicationKey);
                objectData.Add(secretElement);

                // ReplaceWith only works on an element that has a parent, so the key element is
                // added to objectData before it is swapped for the output of ProcessSensitiveData.
                secretElement.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, secretElement));

                // Set after the replacement so that the processed key, not the raw one, is what
                // ObjectData carries.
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
        /// Writes the parameters as an XML fragment and stores the resulting text in
        /// context.ConnectionParameters under this connection manager, overwriting any entry it
        /// already had.
        /// </summary>
        private static void GenerateConnectionParameters(Context context, AstAzureResourceManagerConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb, new System.Xml.XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ApplicationId", node.ApplicationId);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "Environment", node.Environment);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "TargetServerVersion", ConnectionManagerTranslator.GetTargetServerVersion(context.SsisVersion));
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "TenantId", node.TenantId);
                // The raw ApplicationKey is written here with isSensitive set; it is the only
                // parameter flagged that way.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ApplicationKey", node.ApplicationKey, isSensitive: true);
                
                context.ConnectionParameters[connectionManager] = sb.ToString();
            }
        }
    }
}
