/*
 * Turns a connection node into an SSIS connection manager with CreationName XTRACT. Its object
 * data is a single XtractConnectionManager element that carries the node's connection string as an
 * attribute. Translate matches the node and passes it to TranslateConnection. Unlike the flat-file
 * and MSTERA translators, no connection parameters are stored in the Context.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    using AstNode = Ixvatro.Languages.Biml.AstNode;
    using Model.Interfaces;
    using Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Connection;
    using Ixvatro.Utility.Database;
    using Ixvatro.Utility.Database.Providers;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Xml;
    using Translator.PlugIns;
    using System.Data.Common;
    using Ixvatro.Utility.Logging;

    static class TheobaldXtractSapConnectionTranslator
    {
        /// <summary>
        /// The attribute ties this method to AstTheobaldXtractSapConnectionNode. Null is returned
        /// when TryMatch reports no match.
        /// </summary>
        [AstToSsisTranslator(typeof(AstTheobaldXtractSapConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (ConnectionManagerTranslator.TryMatch<AstTheobaldXtractSapConnectionNode>(node, out AstConnectionReferenceBaseNode connectionReferenceBaseNode, out AstTheobaldXtractSapConnectionNode connectionNode))
            {
                return TranslateConnection(connectionReferenceBaseNode, connectionNode, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Returns the manager. The log event is ended in the finally block whether or not building
        /// it throws.
        /// </summary>
        private static IConnectionManager TranslateConnection(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstTheobaldXtractSapConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager",
                    "AstTheobaldXtractSapConnectionNode", node.ScopedName);

                // TranslateConnectionBase supplies the manager built from the reference. Only
                // CreationName and ObjectData are set here.
                IConnectionManager package = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                package.Properties.Add(Utility.CreateProperty(context, package, "CreationName", "XTRACT"));

                // The connection string is XML-escaped because it sits inside a quoted attribute.
                // For example, a value containing a&b is written as a&amp;b, and quotes no longer
                // end the attribute early.
                string xtractConnection = @"<XtractConnectionManager " +
                    "ConnectionString=\"" + System.Security.SecurityElement.Escape(node.ConnectionString) +
                    "\" />";

                package.ObjectData = new UnencodedXml(xtractConnection);

                return package;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }
    }
}
