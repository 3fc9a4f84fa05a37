/*
 * Turns a custom SSIS connection node into a connection manager whose CreationName and ObjectData
 * come straight from the node. The attributed Translate overload is the entry point. TryMatch
 * splits the incoming node into its connection reference and the typed connection. The typed
 * overload then builds the shared base manager, adds the CreationName property and wraps the
 * node's ObjectData unchanged as unencoded XML, all inside one logging start/end pair.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
	internal static class CustomSsisConnectionTranslator
	{
		[AstToSsisTranslator(typeof(AstCustomSsisConnectionNode))]
		public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
		{
			AstConnectionReferenceBaseNode connectionReferenceBaseNode;
			AstCustomSsisConnectionNode customSsisConnectionNode;
			if (ConnectionManagerTranslator.TryMatch<AstCustomSsisConnectionNode>(node, out connectionReferenceBaseNode, out customSsisConnectionNode))
			{
				return CustomSsisConnectionTranslator.Translate(connectionReferenceBaseNode, customSsisConnectionNode, parentItem, context);
			}
			// When TryMatch rejects the node, this returns null and the caller gets no manager for
			// it.
			return null;
		}

		public static IConnectionManager Translate(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstCustomSsisConnectionNode node, IFrameworkItem parentItem, Context context)
		{
			LogEvent logEvent = null;
			try
			{
				logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", new string[]
				{
					"AstCustomSsisConnectionNode",
					node.ScopedName
				});
				IConnectionManager connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
				connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", node.CreationName));
				connectionManager.ObjectData = new UnencodedXml(node.ObjectData);
				return connectionManager;
			}
			finally
			{
				logEvent.LogEnd();
			}
		}
	}
}
