/*
 * Translates a Biml HDInsight connection node into an SSIS connection manager with creation name
 * AzureHDInsight. Translate checks the node through TryMatch and passes both matched views to
 * TranslateHDInsightConnection. That method builds the base connection manager and attaches object
 * data holding the connection string and a processed password element. It then calls
 * GenerateConnectionParameters, which stores an XML parameter fragment in
 * context.ConnectionParameters keyed by the connection manager, so that step must run after the
 * manager exists.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    /// <summary>
    /// Handles the translations between SSIS connection nodes and BimlConnection nodes.
    /// </summary>
    internal class HDInsightConnectionTranslator
    {
        [AstToSsisTranslator(typeof(AstHDInsightConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // A node that TryMatch does not accept as an HDInsight connection yields null, and no
            // connection manager is built for it.
            if (!ConnectionManagerTranslator.TryMatch<AstHDInsightConnectionNode>(node, out var astConnectionReferenceBaseNode, out var astHDInsightConnectionNode)) return null;

            return TranslateHDInsightConnection(astConnectionReferenceBaseNode, astHDInsightConnectionNode, parentItem, context);
        }
        
        public static IConnectionManager TranslateHDInsightConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstHDInsightConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // The log event is opened before the try so the finally block can close it even when
            // translation throws.
            var astLogEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstHDInsightConnectionNode", node.ScopedName);

            try
            {
                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "AzureHDInsight"));

                var connectionParameters = new Dictionary<string, object>(2) {
                    { "ConnectionString", node.RenderedConnectionString }
                };

                // Object data starts from the shared generic template and carries only the
                // rendered connection string; the password is added separately below.
                var objectData = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("AzureHDInsightConnectionManager", connectionParameters, context.SsisVersion));

                // The password element is always added here, even when node.Password is null or
                // empty, whereas the OData translator skips it in that case.
                var password = new XElement("{www.microsoft.com/SqlServer/Dts}Password", node.Password);
                // The element must be attached to objectData before ReplaceWith, because LINQ to
                // XML throws when replacing an element that has no parent.
                objectData.Add(password);
                // Whatever ProcessSensitiveData returns takes the raw password element's place
                // inside objectData.
                password.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, password));
                connectionManager.ObjectData = new UnencodedXml(objectData);

                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                astLogEvent.LogEnd();
            }
        }

        private static void GenerateConnectionParameters(Context context, AstHDInsightConnectionNode node, IConnectionManager connectionManager)
        {
            var backingStream = new StringBuilder();
            // Fragment conformance lets the writer emit several sibling parameter elements without
            // a single root element.
            using (var xmlWriter = XmlWriter.Create(backingStream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ClusterDnsName", node.Cluster);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                // Only the password parameter passes the extra true argument, as every password
                // parameter in these translators does.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "Password", node.Password, true);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "TargetServerVersion", ConnectionManagerTranslator.GetTargetServerVersion(context.SsisVersion));
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "Username", node.Username);

                // The fragment is stored per connection manager; assigning by key replaces any
                // earlier entry for the same manager.
                context.ConnectionParameters[connectionManager] = backingStream.ToString();
            }
        }
    }
}
