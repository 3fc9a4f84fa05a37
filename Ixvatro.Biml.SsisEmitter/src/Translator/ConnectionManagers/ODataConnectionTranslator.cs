/*
 * Translates a Biml OData connection node into an SSIS connection manager with creation name
 * ODATA. TranslateODataConnection builds the base manager and fills a parameter dictionary for the
 * generic object data. That dictionary includes the authentication type mapped to a string by
 * AuthTypeMapping and a True or False online-services flag. A processed password element is
 * appended only when a password is given. GenerateConnectionParameters then writes the parameter
 * fragment that context.ConnectionParameters keeps for the manager. An authentication value
 * outside the five mapped cases makes AuthTypeMapping throw, which aborts the whole translation.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System;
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
using System.Collections.Generic;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    /// <summary>
    /// Handles the translations between SSIS connection nodes and BimlConnection nodes.
    /// </summary>
    internal class ODataConnectionTranslator
    {
        [AstToSsisTranslator(typeof(AstODataConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Returns null for nodes that TryMatch does not accept as OData connections.
            if (!ConnectionManagerTranslator.TryMatch<AstODataConnectionNode>(node, out var astConnectionReferenceBaseNode, out var astODataConnectionNode)) return null;

            return TranslateODataConnection(astConnectionReferenceBaseNode, astODataConnectionNode, parentItem, context);
        }
        
        public static IConnectionManager TranslateODataConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstODataConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Started before the try so the finally block ends it even when AuthTypeMapping
            // throws.
            var astLogEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstODataConnectionNode", node.ScopedName);

            try
            {
                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "ODATA"));

                // AuthTypeMapping runs while this initializer is evaluated, so an unsupported
                // authentication fails here, before any object data is built.
                var connectionParameters = new Dictionary<string, object>(2) {
                    { "UserName", node.Username },
                    { "ConnectionString", node.RenderedConnectionString },
                    { "Url", node.DocumentLocation },
                    { "AuthType", AuthTypeMapping(node.Authentication) }
                };

                // MicrosoftOnlineServicesAuth is "True" only for MicrosoftOnlineService. Every
                // other authentication type gives "False".
                if (node.Authentication == ODataAuthentication.MicrosoftOnlineService) {
                    connectionParameters["MicrosoftOnlineServicesAuth"] = "True";
                }
                else{
                    connectionParameters["MicrosoftOnlineServicesAuth"] = "False";
                }

                // The dictionary entries feed the generic object data template together with the
                // SSIS version.
                var objectData = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("ODataConnectionManager", connectionParameters, context.SsisVersion));
                
                // No password element is written when the password is null or empty, so in that
                // case the object data carries only the generic parameters.
                if (!string.IsNullOrEmpty(node.Password))
                {
                    var password = new XElement("{www.microsoft.com/SqlServer/Dts}Password", node.Password);
                    // The element needs a parent before ReplaceWith can swap in the processed
                    // sensitive form.
                    objectData.Add(password);
                    password.ReplaceWith(Utility.ProcessSensitiveData(context, connectionReferenceBaseNode, password));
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

        /// <summary>
        /// Maps each supported authentication value to an identically spelled string; for example,
        /// WindowsAuthentication becomes "WindowsAuthentication". Any other value throws, and the
        /// message names that value.
        /// </summary>
        private static string AuthTypeMapping(ODataAuthentication authentication)
        {
            switch (authentication)
            {
                case ODataAuthentication.BasicAuthentication:
                    return "BasicAuthentication";
                case ODataAuthentication.WindowsAuthentication:
                    return "WindowsAuthentication";
                case ODataAuthentication.MicrosoftDynamicsAxOnline:
                    return "MicrosoftDynamicsAxOnline";
                case ODataAuthentication.MicrosoftDynamicsCrmOnline:
                    return "MicrosoftDynamicsCrmOnline";
                case ODataAuthentication.MicrosoftOnlineService:
                    return "MicrosoftOnlineService";
                default:
                    throw new Exception("The OData connection does not support an Authentication of type'" + authentication.ToString() + "'.");
            }
        }


        private static void GenerateConnectionParameters(Context context, AstODataConnectionNode node, IConnectionManager connectionManager)
        {
            var backingStream = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(backingStream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // The fragment receives node.Authentication itself, not the string from
                // AuthTypeMapping that the object data uses.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "AuthType", node.Authentication);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                // The password parameter is written even when the password is empty, while the
                // object data above omits it in that case; the extra true is the argument every
                // password parameter here passes.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "Password", node.Password, true);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "TargetServerVersion", ConnectionManagerTranslator.GetTargetServerVersion(context.SsisVersion));
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "Url", node.DocumentLocation);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "UserName", node.Username);

                // Stored under the connection manager, replacing any earlier fragment for it.
                context.ConnectionParameters[connectionManager] = backingStream.ToString();
            }
        }
    }
}
