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
    /// Builds the settings element for a transfer-jobs task. Older formats get every attribute,
    /// while Ssis2012 and later drop values equal to their defaults.
    /// </summary>
    internal static class TransferJobsTranslator
    {
        [AstToSsisTranslator(typeof(AstTransferJobsTaskNode))]
        public static IAstNode Translate(AstNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            if (node is AstTransferJobsTaskNode retryIndividual)
            {
                return TranslateTransferJobsTask(retryIndividual, parentItem, context);
            }

            return null;
        }

        public static IExecutable TranslateTransferJobsTask(AstTransferJobsTaskNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent eventInfo = null;
            try
            {
                eventInfo = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", nameof(AstTransferJobsTaskNode), node.ScopedName);
                IExecutable exe = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                // No named jobs means all jobs are transferred.
                bool transferAllJobs = node.Jobs.Count == 0;
                XElement objectData = new XElement("TransferJobsTaskData");

                // False is the default, so from Ssis2012 the flag is written only when it is true.
                if (context.SsisVersion < SsisVersion.Ssis2012 || transferAllJobs)
                {
                    objectData.Add(new XAttribute("TransferAllJobs", Utility.BoolString(context, transferAllJobs)));
                }

                var jobsList = Utility.CreateSafeArrayFormat(node.Jobs);
                // From Ssis2012, a list that formats as "0" counts as the default and is omitted.
                if (context.SsisVersion < SsisVersion.Ssis2012 || jobsList != "0")
                {
                    objectData.Add(new XAttribute("JobsList", jobsList));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.IfObjectExists != TransferTaskObjectExistsOption.Fail)
                {
                    objectData.Add(new XAttribute("IfObjectExists", node.IfObjectExists));
                }

                // Enabling jobs at the destination is off by default, so Ssis2012 and later write
                // it only when it is set.
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.EnableJobsAtDestination)
                {
                    objectData.Add(new XAttribute("EnableJobsAtDestination", Utility.BoolString(context, node.EnableJobsAtDestination)));
                }

                // Connection names are written as given, in every format.
                objectData.Add(new XAttribute("SourceConnection", node.SourceConnection.Name));
                objectData.Add(new XAttribute("DestinationConnection", node.DestinationConnection.Name));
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
