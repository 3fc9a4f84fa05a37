using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    /// <summary>
    /// Builds the settings element for a transfer-error-messages task. Package formats below Ssis2012 get
    /// every attribute. From Ssis2012 on, values equal to their defaults are left out.
    /// </summary>
    internal static class TransferErrorMessagesTranslator
    {
        [AstToSsisTranslator(typeof(AstTransferErrorMessagesTaskNode))]
        public static IAstNode Translate(AstNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            // Any other node type gets null back.
            if (node is AstTransferErrorMessagesTaskNode retryIndividual)
            {
                return TranslateTransferErrorMessagesTask(retryIndividual, parentItem, context);
            }

            return null;
        }

        public static IExecutable TranslateTransferErrorMessagesTask(AstTransferErrorMessagesTaskNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent eventInfo = null;
            try
            {
                eventInfo = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", nameof(AstTransferErrorMessagesTaskNode), node.ScopedName);
                IExecutable exe = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                XElement objectData = new XElement("TransferErrorMessagesTaskData");

                // An empty message list means every error message is transferred. From Ssis2012
                // the flag is written only in that true case.
                bool taskAllErrorMessages = node.ErrorMessages.Count == 0;
                if (context.SsisVersion < SsisVersion.Ssis2012 || taskAllErrorMessages)
                {
                    // From Ssis2012 the flag is written via bool.ToString as "True"/"False". Older
                    // formats pass the bool to XAttribute, which writes lowercase "true"/"false".
                    objectData.Add((context.SsisVersion >= SsisVersion.Ssis2012)
                        ? new XAttribute("TransferAllErrorMessages", taskAllErrorMessages.ToString())
                        : new XAttribute("TransferAllErrorMessages", taskAllErrorMessages)
                    );
                }

                string errorMessagesList = Utility.CreateSafeArrayFormat(node.ErrorMessages);
                // From Ssis2012, a list that formats as "0" is treated as the default and left
                // out.
                if (context.SsisVersion < SsisVersion.Ssis2012 || errorMessagesList != "0")
                {
                    objectData.Add(new XAttribute("ErrorMessagesList", errorMessagesList));
                }

                string errorMessageLanguagesList = Utility.CreateSafeArrayFormat(node.ErrorMessageLanguages);
                if (context.SsisVersion < SsisVersion.Ssis2012 || errorMessageLanguagesList != "0")
                {
                    objectData.Add(new XAttribute("ErrorMessageLanguagesList", errorMessageLanguagesList));
                }

                // Fail is the default and is written only for older formats.
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.IfObjectExists != TransferTaskObjectExistsOption.Fail)
                {
                    objectData.Add(new XAttribute("IfObjectExists", node.IfObjectExists));
                }

                // Both connections are written in every format, resolved through
                // Utility.LookupConnection.
                objectData.Add(new XAttribute("SourceConnection", Utility.LookupConnection(context, parentItem, node.SourceConnection.Name)));
                objectData.Add(new XAttribute("DestinationConnection", Utility.LookupConnection(context, parentItem, node.DestinationConnection.Name)));

                exe.ObjectData = new UnencodedXml(objectData);

                return exe;
            }
            finally
            {
                eventInfo.LogEnd();
            }
        }
    }
}
