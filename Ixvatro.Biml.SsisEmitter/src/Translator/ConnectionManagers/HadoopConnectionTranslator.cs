/*
 * Translates a Biml Hadoop connection node into an SSIS connection manager with creation name
 * Hadoop. Translate filters the node through TryMatch and passes it to TranslateHadoopConnection.
 * That method refuses to continue without the third-party components license flag or with an SSIS
 * version below Ssis2016. Otherwise it builds the base connection manager and object data carrying
 * the rendered connection string plus optional WebHDFS and WebHCat password elements, then calls
 * GenerateConnectionParameters. That step reads individual settings back out of the rendered
 * connection string and stores them as an XML parameter fragment in context.ConnectionParameters
 * under the connection manager.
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
using Ixvatro.Utility.Database;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    /// <summary>
    /// Handles the translations between SSIS connection nodes and BimlConnection nodes.
    /// </summary>
    internal class HadoopConnectionTranslator
    {
        [AstToSsisTranslator(typeof(AstHadoopConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // TryMatch yields both the reference-base view and the typed Hadoop view of the same
            // node; null is returned when it does not match.
            if (!ConnectionManagerTranslator.TryMatch<AstHadoopConnectionNode>(node, out var astConnectionReferenceBaseNode, out var astHadoopConnectionNode)) return null;

            return TranslateHadoopConnection(astConnectionReferenceBaseNode, astHadoopConnectionNode, parentItem, context);
        }

        public static IConnectionManager TranslateHadoopConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstHadoopConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Opened before the try so the finally block closes it on every path, including the
            // license and version exceptions below.
            var astLogEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstHadoopConnectionNode", node.ScopedName);

            try
            {
                // Both guards run before TranslateConnectionBase, so a rejected node never reaches
                // connection manager creation.
                if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("HadoopConnection", "Use CustomComponent syntax or acquire an upgraded license key.");
                }

                // Any version ordered below Ssis2016 is rejected, for example Ssis2014; the
                // exception carries both the current version and the minimum version.
                if (context.SsisVersion < SsisVersion.Ssis2016)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, SsisVersion.Ssis2016);
                }

                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "Hadoop"));

                var connectionParameters = new Dictionary<string, object>(1) { { "ConnectionString", node.RenderedConnectionString } };

                // This overload of CreateGenericObjectData takes extra arguments that the
                // HDInsight and OData translators do not pass.
                var objectData = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("HadoopConnectionManager", connectionParameters, string.Empty, null, context.SsisVersion, false));

                // The WebHDFS password element is added only when the WebHDFS sub-node exists and
                // its password is not null, empty or whitespace; otherwise object data holds no
                // such element.
                if (node.WebHDFS != null && !string.IsNullOrWhiteSpace(node.WebHDFS.Password))
                {
                    var webHdfsPassword = new XElement("{www.microsoft.com/SqlServer/Dts}WebHdfsPassWord", node.WebHDFS.Password);
                    // Attaching the element first gives it a parent, which ReplaceWith requires.
                    objectData.Add(webHdfsPassword);
                    // The processed result replaces the raw password element in place.
                    webHdfsPassword.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, webHdfsPassword));
                }

                // The same rule as for WebHDFS applies here, to the WebHCat sub-node and its
                // password.
                if (node.WebHCat != null && !string.IsNullOrWhiteSpace(node.WebHCat.Password))
                {
                    var webHCatPassword = new XElement("{www.microsoft.com/SqlServer/Dts}WebHcatPassWord", node.WebHCat.Password);
                    objectData.Add(webHCatPassword);
                    webHCatPassword.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, webHCatPassword));
                }

                connectionManager.ObjectData = new UnencodedXml(objectData);

                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                astLogEvent.LogEnd();
            }
        }

        private static void GenerateConnectionParameters(Context context, AstHadoopConnectionNode node, IConnectionManager connectionManager)
        {
            var backingStream = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(backingStream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // Each lookup reads one named key from the rendered connection string into a typed
                // local: bool for the two enable flags and string for the rest. These values
                // therefore follow the connection string, not the WebHDFS and WebHCat sub-nodes.
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("EnableWebHCat", node.RenderedConnectionString, out bool enableWebHCat);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("EnableWebHdfs", node.RenderedConnectionString, out bool enableWebHdfs);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHdfsPort", node.RenderedConnectionString, out string webHdfsPort);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHdfsUserName", node.RenderedConnectionString, out string webHdfsUsername);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHCatDomain", node.RenderedConnectionString, out string webHCatDomain);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHCatHostName", node.RenderedConnectionString, out string webHCatHostName);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHCatPort", node.RenderedConnectionString, out string webHCatPort);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHCatUserName", node.RenderedConnectionString, out string webHCatUsername);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHdfsDomain", node.RenderedConnectionString, out string webHdfsDomain);
                DatabaseHelpers.DbConnectionStringBuilderSafeSearch("WebHdfsHostName", node.RenderedConnectionString, out string webHdfsHostName);

                // The order of these calls is the order of the elements in the stored fragment.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "TargetServerVersion", ConnectionManagerTranslator.GetTargetServerVersion(context.SsisVersion));
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "EnableWebHCat", enableWebHCat);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "EnableWebHdfs", enableWebHdfs);
                // The connection-string keys WebHdfsPort and WebHdfsUserName are written under the
                // shorter parameter names HdfsPort and HdfsUserName.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "HdfsPort", webHdfsPort);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "HdfsUserName", webHdfsUsername);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHCatDomain", webHCatDomain);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHCatHostName", webHCatHostName);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHCatPort", webHCatPort);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHCatUserName", webHCatUsername);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsDomain", webHdfsDomain);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsHostName", webHdfsHostName);
                // Authentication types come from the sub-nodes rather than the connection string;
                // a missing sub-node gives HadoopAuthentication.Unspecified.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHCatAuthType", node.WebHCat != null ? node.WebHCat.Authentication : HadoopAuthentication.Unspecified);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsAuthType", node.WebHDFS != null ? node.WebHDFS.Authentication : HadoopAuthentication.Unspecified);
                // Passwords also come from the sub-nodes, and null is written when a sub-node is
                // absent. Unlike the object data above, a whitespace-only password is still passed
                // on here.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHdfsPassword", node.WebHDFS != null ? node.WebHDFS.Password : null, true);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "WebHCatPassword", node.WebHCat != null ? node.WebHCat.Password : null, true);

                // The fragment is keyed by the connection manager, so a second translation of the
                // same manager replaces the stored fragment.
                context.ConnectionParameters[connectionManager] = backingStream.ToString();
            }
        }
    }
}
