/*
 * Turns a master-stored-procedures transfer node into an SSIS executable whose object data is a
 * settings element. After the shared task translator builds the executable, the all-procedures
 * flag, the procedure list, the if-exists mode and both connection names are added. Every
 * attribute except the two connections is gated on context.SsisVersion. Translate is the untyped
 * entry point and returns null for other node types.
 */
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
    /// Builds the settings element for transferring master stored procedures. Ssis2012 and later
    /// omit values equal to their defaults.
    /// </summary>
    internal static class TransferStoredProceduresTranslator
    {
        [AstToSsisTranslator(typeof(AstTransferMasterStoredProceduresTaskNode))]
        public static IAstNode Translate(AstNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            // A node of any other type returns null instead of throwing.
            if (node is AstTransferMasterStoredProceduresTaskNode transferStoredProceduresTask)
            {
                return TranslateTransferStoredProceduresTask(transferStoredProceduresTask, parentItem, context);
            }

            return null;
        }

        public static IExecutable TranslateTransferStoredProceduresTask(AstTransferMasterStoredProceduresTaskNode node, Flow.FlowFramework.Model.IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent eventInfo = null;
            try
            {
                // The log event is keyed by the node's scoped name and is ended in the finally
                // block.
                eventInfo = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", nameof(AstTransferMasterStoredProceduresTaskNode), node.ScopedName);
                IExecutable exe = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                XElement objectData = new XElement("TransferStoredProceduresTaskData");

                // An empty procedure list means all procedures are transferred. From Ssis2012 the
                // flag appears only when true.
                bool transferAllObjects = node.StoredProcedures.Count == 0;
                // Example: with no procedures listed under Ssis2012, TransferAllStoredProcedures
                // is written with Utility.BoolString's text for true. With three procedures
                // listed, it is omitted.
                if (context.SsisVersion < SsisVersion.Ssis2012 || transferAllObjects)
                {
                    objectData.Add(new XAttribute("TransferAllStoredProcedures", Utility.BoolString(context, transferAllObjects)));
                }

                string storedProceduresList = Utility.CreateSafeArrayFormat(node.StoredProcedures);
                // From Ssis2012, a list that formats as "0" is treated as the default and left
                // out.
                if (context.SsisVersion < SsisVersion.Ssis2012 || storedProceduresList != "0")
                {
                    objectData.Add(new XAttribute("StoredProceduresList", storedProceduresList));
                }

                // Fail is treated as the default mode and is omitted from Ssis2012. Any other mode
                // is written by its enum member name.
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.IfObjectExists != TransferTaskObjectExistsOption.Fail)
                {
                    objectData.Add(new XAttribute("IfObjectExists", node.IfObjectExists));
                }

                // Connection names are written as given, not resolved through the package. The
                // destination goes under the attribute name m_DestinationConnectionID.
                objectData.Add(new XAttribute("SourceConnection", node.SourceConnection.Name));
                objectData.Add(new XAttribute("m_DestinationConnectionID", node.DestinationConnection.Name));

                exe.ObjectData = new UnencodedXml(objectData);

                return exe;
            }
            finally
            {
                // Ends the log event whether the method returns or throws.
                eventInfo.LogEnd();
            }
        }
    }
}
