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
    /// Builds the settings element for a transfer-logins task. Older formats get every attribute,
    /// while Ssis2012 and later omit defaults.
    /// </summary>
    internal static class TransferLoginsTranslator
    {
        [AstToSsisTranslator(typeof(AstTransferLoginsTaskNode))]
        public static IAstNode Translate(AstNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            if (node is AstTransferLoginsTaskNode transferLoginsTask)
            {
                return TranslateTransferLoginsTask(transferLoginsTask, parentItem, context);
            }

            return null;
        }

        public static IExecutable TranslateTransferLoginsTask(AstTransferLoginsTaskNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent eventInfo = null;
            try
            {
                eventInfo = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", nameof(AstTransferLoginsTaskNode), node.ScopedName);
                IExecutable exe = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                XElement objectData = new XElement("TransferLoginsTaskData");

                // SelectedLogins is the default mode and is left out from Ssis2012.
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.LoginsToTransfer != TransferLoginsTaskLoginsToTransfer.SelectedLogins)
                {
                    objectData.Add(new XAttribute("LoginsToTransfer", node.LoginsToTransfer));
                }

                // CopySids defaults to false. From Ssis2012 it is written as "True" from
                // bool.ToString. Older formats get lowercase "true"/"false" from XAttribute.
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.CopySids)
                {
                    objectData.Add((context.SsisVersion >= SsisVersion.Ssis2012)
                        ? new XAttribute("CopySids", node.CopySids.ToString())
                        : new XAttribute("CopySids", node.CopySids)
                    );
                }

                string loginsList = Utility.CreateSafeArrayFormat(node.Logins);
                // The list from Logins is written under LoginList. From Ssis2012 it is dropped
                // when it formats as "0".
                if (context.SsisVersion < SsisVersion.Ssis2012 || loginsList != "0")
                {
                    objectData.Add(new XAttribute("LoginList", loginsList));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.IfObjectExists != TransferTaskObjectExistsOption.Fail)
                {
                    objectData.Add(new XAttribute("IfObjectExists", node.IfObjectExists));
                }

                // Both connection names are written as given, whatever the format.
                objectData.Add(new XAttribute("SourceConnection", node.SourceConnection.Name));
                objectData.Add(new XAttribute("DestinationConnection", node.DestinationConnection.Name));

                // The databases list follows the same rule and is omitted from Ssis2012 when it
                // formats as "0".
                string databasesList = Utility.CreateSafeArrayFormat(node.Databases);
                if (context.SsisVersion < SsisVersion.Ssis2012 || databasesList != "0")
                {
                    objectData.Add(new XAttribute("DatabasesList", databasesList));
                }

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
