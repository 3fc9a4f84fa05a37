/*
 * Translates a Hadoop Pig task node into an SSIS executable whose object data is a HadoopPigTask
 * XML element carrying the connection id, the script source and the timeout. Translate enforces
 * the license check and hands matching nodes to TranslateHadoopPigTask. That method builds the
 * common executable through ExecutableTranslator, fills in the XML and closes its log event in a
 * finally block.
 */
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
	internal static class HadoopPigTranslator
	{
		/// <summary>
		/// The attribute binds this method to AstHadoopPigTaskNode. The license is checked first,
		/// so an unlicensed setup throws UnlicensedFeatureAccessException even for a node of
		/// another type. Such a node otherwise yields null.
		/// </summary>
		[AstToSsisTranslator(typeof(AstHadoopPigTaskNode))]
		public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
		{
			if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
			{
				throw new UnlicensedFeatureAccessException("HadoopPig", "Use CustomTask syntax or acquire an upgraded license key.");
			}

			if (node is AstHadoopPigTaskNode hadoopPigTaskNode)
			{
				return HadoopPigTranslator.TranslateHadoopPigTask(hadoopPigTaskNode, parentItem, context);
			}
			return null;
		}

		/// <summary>
		/// The log event is opened inside the try, so the finally block ends it on success and on
		/// any exception thrown while building.
		/// </summary>
		private static IExecutable TranslateHadoopPigTask(AstHadoopPigTaskNode node, IFrameworkItem parentItem, Context context)
		{
			LogEvent le = null;
			try
			{
				le = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new string[]
				{
					"AstHadoopPigTaskNode",
					node.ScopedName
				});
				// The common executable comes from the shared task translation, given the Pig task
				// type name and a fixed description string. ExecutableType is then set again on
				// the result.
				IExecutable executable = ExecutableTranslator.TranslateTaskNode(node, "HadoopPigTask", "Hadoop Pig Task; (C) Microsoft Corporation; All Rights Reserved", parentItem, context);
				executable.ExecutableType = "HadoopPigTask";
				XElement objectData = new XElement("HadoopPigTask");
				// The connection named on the node is looked up through Utility.LookupConnection,
				// and the result is stored as HadoopConnectionId.
				objectData.Add(new XAttribute("HadoopConnectionId", Utility.LookupConnection(context, parentItem, node.Connection.Name)));

				// Exactly one of these casts succeeds for a direct resource or a Hadoop script
				// resource. Inline bodies are written as DirectInput with InlineScript, and files
				// as ScriptFile with ScriptFilePath. Other source types leave out SourceType
				// entirely.
				var scriptResourceNode = node.Source as AstDirectResourceNode;
				var scriptFileNode = node.Source as AstHadoopScriptResourceNode;

				if (scriptResourceNode != null)
				{
					objectData.Add(new XAttribute("SourceType", "DirectInput"));
					objectData.Add(new XAttribute("InlineScript", scriptResourceNode.Body));
				}

				if (scriptFileNode != null)
				{
					objectData.Add(new XAttribute("SourceType", "ScriptFile"));
					objectData.Add(new XAttribute("ScriptFilePath", scriptFileNode.FilePath));
				}

				// The timeout attribute is added regardless of the source kind.
				objectData.Add(new XAttribute("TimeoutInMinutes", node.TimeoutInMinutes));

				executable.ObjectData = new UnencodedXml(objectData);
				return executable;
			}
			finally
			{
				le.LogEnd();
			}
		}
	}
}
