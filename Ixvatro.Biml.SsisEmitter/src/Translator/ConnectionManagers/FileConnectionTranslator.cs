/*
 * Translates a file connection node into an SSIS connection manager whose creation name is
 * MULTIFILE when the node has multiple files and FILE otherwise. The registered Translate overload
 * matches the node and passes the reference and typed node to the public Translate overload. That
 * overload builds the base manager, then the ObjectData XML from the file path and usage type,
 * then calls GenerateConnectionParameters. That step stores a single ConnectionString parameter
 * fragment in context.ConnectionParameters under the manager. Logging starts and ends around the
 * whole build.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Logging;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    static class FileConnectionTranslator
    {
        /// <summary>
        /// This plug-in handles the translation of AstFileConnectionNodes.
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
        [AstToSsisTranslator(typeof(AstFileConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstConnectionReferenceBaseNode connectionReferenceBaseNode;
            AstFileConnectionNode typedNode;

            // Null is returned when the node does not match, so no manager is created and nothing
            // is logged.
            if (ConnectionManagerTranslator.TryMatch(node, out connectionReferenceBaseNode, out typedNode))
            {
                return Translate(connectionReferenceBaseNode, typedNode, parentItem, context);
            }
            return null;
        }

        /// <summary>
        /// Public, so it can also be called directly with an already matched reference and file
        /// node, skipping TryMatch.
        /// </summary>
        public static IConnectionManager Translate(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstFileConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;

            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, @"Emit SSIS Connection Manager", new[] { @"AstFileConnectionNode", node.ScopedName });

                IConnectionManager connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);

                // CreationName
                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, @"CreationName", node.HasMultipleFiles ? @"MULTIFILE" : @"FILE"));

                // The usage enum is turned into its string form and parsed back as an
                // SsisFileUsageType friendly name, then cast to an integer, so the two enums are
                // linked by name rather than by number.
                int fileUsageType = (int)EnumTranslator.ConvertFromFriendlyName<SsisFileUsageType>(EnumTranslator.ConvertToString(node.FileUsageType));

                // ObjectData
                Dictionary<string, object> objectData = new Dictionary<string, object>
                {
                    // ConnectionString
                    { @"ConnectionString", node.FilePath }
                };
                // Before SSIS 2012 FileUsageType is always written; from 2012 on it is left out
                // when the value is 0, so a 2012 target with usage 0 gets only ConnectionString.
                if ((context.SsisVersion < SsisVersion.Ssis2012) || (fileUsageType != 0))
                {
                    objectData.Add(@"FileUsageType", fileUsageType);
                }

                connectionManager.ObjectData = new UnencodedXml(ConnectionManagerTranslator.CreateGenericObjectData(@"ConnectionManager", objectData, context.SsisVersion));

                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        static void GenerateConnectionParameters(Context context, AstFileConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder parameterContent = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(parameterContent, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {

                // The parameter uses RenderedConnectionString, while ObjectData above used
                // FilePath.
                ConnectionManagerTranslator.WriteConnectionParameter(writer, connectionManager, @"ConnectionString", node.RenderedConnectionString);


                // Indexer assignment replaces any fragment already stored for this manager.
                context.ConnectionParameters[connectionManager] = parameterContent.ToString();
            }
        }
    }
}
