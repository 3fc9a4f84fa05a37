/*
 * Translates a Biml SQL Server management connection node into an SSIS connection manager with
 * creation name SMOServer. The object data is built directly as an SMOServerConnectionManager
 * element carrying the rendered connection string. It has a PassWord child that is always present,
 * whose attributes depend on the SSIS version and on whether a password is set. Unlike the other
 * connection translators alongside it, this one produces no connection parameter fragment, so
 * context.ConnectionParameters gets no entry for this manager.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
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
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    /// <summary>
    /// Handles the translations between SSIS connection nodes and Biml SMO connection nodes.
    /// </summary>
    internal static class SmoConnectionTranslator
    {
        [AstToSsisTranslator(typeof(AstSqlServerManagementConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // A node that TryMatch does not accept yields null.
            if (!ConnectionManagerTranslator.TryMatch<AstSqlServerManagementConnectionNode>(node, out var astConnectionReferenceBaseNode, out var astSmoConnectionNode)) return null;

            return TranslateSmoConnection(astConnectionReferenceBaseNode, astSmoConnectionNode, parentItem, context);
        }

        private static IConnectionManager TranslateSmoConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstSqlServerManagementConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Opened before the try so the finally block always closes it.
            var astLogEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstSqlServerManagementConnectionNode", node.ScopedName);

            try
            {
                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "SMOServer"));

                // No generic template is used here; the element has no namespace and holds the
                // connection string as an attribute.
                var objectData = new XElement("SMOServerConnectionManager", new XAttribute("ConnectionString", node.RenderedConnectionString));

                var passwordNode = new XElement("PassWord");

                // Sensitive="1" is set only for versions ordered below Ssis2014.
                if (context.SsisVersion < SsisVersion.Ssis2014)
                {
                    passwordNode.SetAttributeValue("Sensitive", 1);
                }

                // With a non-empty password the element is marked Encrypted and holds the password
                // as text. Without one it stays empty; for example, under Ssis2012 with no
                // password it is a PassWord element carrying only Sensitive="1".
                if (!string.IsNullOrEmpty(node.Password))
                {
                    passwordNode.SetAttributeValue("Encrypted", 1);
                    passwordNode.Add(node.Password);
                }

                objectData.Add(passwordNode);

                connectionManager.ObjectData = new UnencodedXml(objectData);

                return connectionManager;
            }
            finally
            {
                astLogEvent.LogEnd();
            }
        }
    }
}
