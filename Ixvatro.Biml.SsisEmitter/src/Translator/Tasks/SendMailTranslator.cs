/*
 * Builds the send mail task payload: header lines, priority, message source and optional
 * attachments go into a namespaced XML element stored on the executable. The SMTP connection is
 * written as the package's connection manager ID. Message source and attachments go through
 * TaskResourceTranslator, which reports each resource's storage type and value. Priority and
 * source type follow the same pre-2012 rule as the other task translators: always written before
 * 2012, omitted afterwards when they hold the tested value.
 */
using AstNode = Ixvatro.Languages.Biml.AstNode;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    static class SendMailTranslator
    {
        /// <summary>
        /// Registered for AstSendMailTaskNode; returns null when handed any other node type.
        /// </summary>
        [AstToSsisTranslator(typeof(AstSendMailTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            var sendMailTaskNode = node as AstSendMailTaskNode;
            if (sendMailTaskNode != null)
            {
                return TranslateSendMailTask(sendMailTaskNode, parentItem, context);
            }

            return null;
        }


        public static IExecutable TranslateSendMailTask(AstSendMailTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent log = null;
            try
            {
                // Paired with LogEnd in the finally block so the log event closes even on an
                // exception.
                log = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstSendMailTaskNode", node.ScopedName);
                var executable = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                IPackage package = parentItem.FirstThisOrParent<IPackage>();

                var taskData = new XElement("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}SendMailTaskData");
                // The SMTP connection is resolved through the enclosing package to its connection
                // manager ID rather than written by name.
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}SMTPServer", package.GetConnectionManagerId(context, node.SmtpConnection.Name)));
                // Null header lines are replaced by empty strings because an XAttribute cannot
                // hold null.
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}From", node.FromLine ?? string.Empty));
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}To", node.ToLine ?? string.Empty));
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}CC", node.CCLine ?? string.Empty));
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}BCC", node.BccLine ?? string.Empty));
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}Subject", node.Subject ?? string.Empty));
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.Priority != SendMailTaskPriority.Normal)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}Priority", node.Priority));
                }

                // The source is resolved against the new executable, which is why the executable
                // is created before the payload is built.
                var source = TaskResourceTranslator.ToTaskSource(context, node.Source, (IFrameworkItem)executable, ObjectReturnType.ReturnName);
                // From 2012 on, a direct-input source leaves MessageSourceType out; MessageSource
                // itself is always written.
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || source.ResourceType != ResourceStorageType.DirectInput)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}MessageSourceType", source.ResourceType));
                }

                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}MessageSource", source.ResourceValue));

                taskData.Add(new XAttribute("{http://www.w3.org/2000/xmlns/}SendMailTask", "www.microsoft.com/sqlserver/dts/tasks/sendmailtask"));

                // The Attachments element is added only when there is at least one attachment, and
                // holds one FileName attribute with the whole joined list.
                if (node.FileAttachments.Count > 0)
                {
                    taskData.Add(new XElement("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}Attachments", 
                        new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/sendmailtask}FileName", GetAttachments(node, executable, context))));
                }

                executable.ObjectData = new UnencodedXml(taskData);
                return executable;
            }
            finally
            {
                log.LogEnd();
            }
        }

        /// <summary>
        /// Resolves each attachment and joins the results with "|"; for example, two files
        /// resolving to a.txt and b.txt give "a.txt|b.txt". A null or empty list gives an empty
        /// string.
        /// </summary>
        private static string GetAttachments(AstSendMailTaskNode node, IExecutable executable, Context context)
        {
            if (node.FileAttachments != null && node.FileAttachments.Count > 0)
            {
                var attachmentArray = new string[node.FileAttachments.Count];
                for (int i = 0; i < node.FileAttachments.Count; i++)
                {
                    var attachment = TaskResourceTranslator.ToTaskSource(context, node.FileAttachments[i], (IFrameworkItem)executable, ObjectReturnType.ReturnName);
                    // File-connection attachments use the file connection's rendered connection
                    // string instead of ResourceValue. The cast assumes such a resource is an
                    // AstFileResourceNode and throws InvalidCastException otherwise.
                    if (attachment.ResourceType == ResourceStorageType.FileConnection)
                    {
                        attachmentArray[i] = ((AstFileResourceNode)node.FileAttachments[i]).FileConnection.RenderedConnectionString;
                    }
                    else
                    {
                        attachmentArray[i] = attachment.ResourceValue;
                    }
                }

                return string.Join("|", attachmentArray);
            }

            return string.Empty;
        }
    }
}
