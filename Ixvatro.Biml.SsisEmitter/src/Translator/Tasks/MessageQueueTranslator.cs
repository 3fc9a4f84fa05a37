/*
 * Builds the XML payload for a message queue task and attaches it to an executable made by the
 * shared task translator. The registered Translate entry checks the node type and passes it to
 * TranslateMessageQueueTask, which writes one namespaced attribute per task setting. For SSIS
 * versions before 2012, each optional attribute is always written. For later versions, each one is
 * written only when its value differs from the value its condition tests for. The private helpers
 * map the send and receive resource nodes to the file names, variable names, message type and task
 * type that those attributes carry.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    /// <summary>
    /// Stateless translator: every result is computed from the node, its parent item and the
    /// context passed in.
    /// </summary>
    static class MessageQueueTranslator
    {
        /// <summary>
        /// Picked by the attribute for AstMessageQueueTaskNode; any other node type gives null
        /// instead of an exception.
        /// </summary>
        [AstToSsisTranslator(typeof(AstMessageQueueTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            var messageQueueTaskNode = node as AstMessageQueueTaskNode;
            if (messageQueueTaskNode != null)
            {
                return TranslateMessageQueueTask(messageQueueTaskNode, parentItem, context);
            }

            return null;
        }

        public static IExecutable TranslateMessageQueueTask(AstMessageQueueTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent log = null;
            try
            {
                // The log event opened here is closed in the finally block, so it ends even when
                // translation throws.
                log = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstMessageQueueTaskNode", node.ScopedName);
                // The executable comes from the common task translation, and only its ObjectData
                // is filled in below; the enclosing package supplies the DtsxId written as
                // CurrentPackageID.
                var executable = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                IPackage package = parentItem.FirstThisOrParent<IPackage>();

                // The "{namespace}local" XName form puts the element and every attribute below
                // into the message queue task namespace.
                var taskData = new XElement("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}MessageQueueTaskData");
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}CurrentPackageID", package.DtsxId));

                string annotations = node.CombineAnnotations(AnnotationType.Remark);
                // Pattern used throughout: below 2012 the attribute is always emitted, even when
                // empty or false; from 2012 on it is left out when it holds the tested value
                // (empty here, false for the flags). Boolean flags use ToString, giving
                // "True"/"False".
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(annotations))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}TaskDescription", annotations));
                }
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.DataFileOverWritable)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}DataFileOverWritable", node.DataFileOverWritable.ToString()));
                }

                // Lineage and version IDs are only ever written as empty strings, and only for
                // versions before 2012.
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}DTSMessageLineageID", string.Empty));
                }

                // A whitespace-only filter is turned into empty, so from 2012 on it is dropped
                // rather than written as blanks.
                string messagePackageId = node.ReceiveMessageFromPackageFilter.IsNullOrWhiteSpace() ? string.Empty : node.ReceiveMessageFromPackageFilter;
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(messagePackageId))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}DTSMessagePackageID", messagePackageId));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}DTSMessageVersionID", string.Empty));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.ErrorIfMessageTimeout)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}ErrorIfMessageTimeOut", node.ErrorIfMessageTimeout.ToString()));
                }

                // QueuePath is always written and holds the connection's name, not a connection
                // manager ID.
                taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}QueuePath", node.MsmqConnection.Name));

                // From 2012 on, a timeout of 0 leaves the attribute out.
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.ReceiveMessageTimeout != 0)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}ReceiveMessageTimeOut", node.ReceiveMessageTimeout));
                }

                // The same computed message type is written both here and as MessageType further
                // down, under identical conditions.
                string messageType = GetMessageType(node);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || messageType != "DTSMQMessageType_String")
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}ReceiveMessageType", messageType));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.RemoveFromQueue)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}RemoveFromQueue", node.RemoveFromQueue.ToString()));
                }

                // The receive-side helpers each return empty unless ReceiveMessage is the one
                // resource kind they look for, so at most one of SaveDataFileName,
                // StringMessageToVariableName and ReceiveVariableMessage is non-empty.
                string receiveDataFile = GetFileName(node.ReceiveMessage);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(receiveDataFile))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}SaveDataFileName", receiveDataFile));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.StringCompareType != MessageQueueTaskStringCompareType.None)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}StringCompareType", GetStringCompareType(node.StringCompareType)));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(node.StringCompareValue))
                {
                    // A null compare value becomes empty because an XAttribute cannot take a null
                    // value.
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}StringCompareValue", node.StringCompareValue ?? string.Empty));
                }

                string stringVariable = GetStringVariableName(node.ReceiveMessage);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(stringVariable))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}StringMessageToVariableName", stringVariable));
                }

                string receiveVariable = GetVariableName(node.ReceiveMessage);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(receiveVariable))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}ReceiveVariableMessage", receiveVariable));
                }

                // From 2012 on, TaskType appears only for receiver tasks, since "DTSMQType_Sender"
                // is the value that is left out.
                string taskType = GetTaskType(node);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || taskType != "DTSMQType_Sender")
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}TaskType", taskType));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.UseEncryption)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}UseEncryption", node.UseEncryption.ToString()));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.EncryptionAlgorithm != MessageQueueTaskEncryptionAlgorithm.RC2)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}EncryptionAlgorithm", EnumTranslator.ConvertToString(node.EncryptionAlgorithm)));
                }

                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.Use2000Format)
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}Use2000Format", node.Use2000Format.ToString()));
                }

                // The send-side helpers likewise return empty unless SendMessage is a file, direct
                // or variables resource.
                string sendDataFile = GetFileName(node.SendMessage);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(sendDataFile))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}DataFileName", sendDataFile));
                }

                string stringMessage = GetDirectInput(node.SendMessage);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(stringMessage))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}StringMessage", stringMessage));
                }

                string sendVariables = GetVariables(node);
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !string.IsNullOrEmpty(sendVariables))
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}VariableMessage", sendVariables));
                }

                // Mirrors ReceiveMessageType: same value, same condition.
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || messageType != "DTSMQMessageType_String")
                {
                    taskData.Add(new XAttribute("{www.microsoft.com/sqlserver/dts/tasks/messagequeuetask}MessageType", messageType));
                }

                // An attribute in the xmlns namespace declares the prefix MessageQueueTask for the
                // task namespace, so the serialized element uses that prefix.
                taskData.Add(new XAttribute("{http://www.w3.org/2000/xmlns/}MessageQueueTask", "www.microsoft.com/sqlserver/dts/tasks/messagequeuetask"));

                // The finished element becomes the executable's task-specific object data.
                executable.ObjectData = new UnencodedXml(taskData);
                return executable;
            }
            finally
            {
                log.LogEnd();
            }
        }

        /// <summary>
        /// Maps each supported compare enum value to its SSIS string; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetStringCompareType(MessageQueueTaskStringCompareType stringCompareType)
        {
            switch (stringCompareType)
            {
                case MessageQueueTaskStringCompareType.Contains:
                    return "DTSMQStringMessageCompare_Contains";
                case MessageQueueTaskStringCompareType.Exact:
                    return "DTSMQStringMessageCompare_Exact";
                case MessageQueueTaskStringCompareType.IgnoreCase:
                    return "DTSMQStringMessageCompare_IgnoreCase";
                case MessageQueueTaskStringCompareType.None:
                    return "DTSMQStringMessageCompare_None";
                default:
                    throw new ArgumentOutOfRangeException("MessageQueueTaskStringCompareType of \"\"" + stringCompareType + "is not supported.");
            }
        }

        /// <summary>
        /// Returns the literal body only for a direct resource, otherwise empty.
        /// </summary>
        private static string GetDirectInput(AstTaskResourceNode taskResource)
        {
            var direct = taskResource as AstDirectResourceNode;

            return direct != null
                           ? direct.Body
                           : string.Empty;
        }

        /// <summary>
        /// For a file resource, returns the rendered connection string of its file connection, not
        /// the connection name; otherwise empty.
        /// </summary>
        private static string GetFileName(AstTaskResourceNode taskResource)
        {
            var file = taskResource as AstFileResourceNode;

            return file != null
                           ? file.FileConnection.RenderedConnectionString
                           : string.Empty;
        }

        /// <summary>
        /// Qualified variable name for a plain variable resource; a string-variable resource is
        /// handled separately by GetStringVariableName.
        /// </summary>
        private static string GetVariableName(AstTaskResourceNode taskResource)
        {
            var variable = taskResource as AstVariableResourceNode;

            return variable != null
                           ? variable.Variable.QualifiedName
                           : string.Empty;
        }

        private static string GetStringVariableName(AstTaskResourceNode taskResource)
        {
            var stringVariable = taskResource as AstStringVariableResourceNode;

            return stringVariable != null
                           ? stringVariable.Variable.QualifiedName
                           : string.Empty;
        }

        /// <summary>
        /// Joins the qualified names of a variables resource with "=". Each name is prefixed with
        /// "=" and the leading one is then cut off: variables A and B give "=A=B", then "A=B".
        /// </summary>
        private static string GetVariables(AstMessageQueueTaskNode node)
        {
            string variables = string.Empty;
            var variablesResource = node.SendMessage as AstVariablesResourceNode;
            if (variablesResource != null)
            {
                variables = variablesResource.Variables.Aggregate(string.Empty,
                    (current, variableNode) => current + string.Format(System.Globalization.CultureInfo.InvariantCulture, "={0}", variableNode.Variable.QualifiedName));
            }

            // Skipped when there are no variables, since Substring(1) on an empty string would
            // throw.
            if (!variables.IsNullOrWhiteSpace())
            {
                variables = variables.Substring(1);
            }

            return variables;
        }

        /// <summary>
        /// Any send resource makes the task a sender; only a null SendMessage gives receiver.
        /// </summary>
        public static string GetTaskType(AstMessageQueueTaskNode node)
        {
            if (node.SendMessage != null)
            {
                return "DTSMQType_Sender";
            }

            return "DTSMQType_Receiver";
        }

        /// <summary>
        /// Checks run in order and the first match wins. A direct send body gives String, even if
        /// the receive side holds a file. Then a file on either side gives DataFile, variables on
        /// either side give Variables, and a string-variable receive gives the string-to-variable
        /// type. Anything else falls back to String.
        /// </summary>
        public static string GetMessageType(AstMessageQueueTaskNode node)
        {
            if (node.SendMessage is AstDirectResourceNode)
            {
                return "DTSMQMessageType_String";
            }

            if (node.SendMessage is AstFileResourceNode || node.ReceiveMessage is AstFileResourceNode)
            {
                return "DTSMQMessageType_DataFile";
            }

            if (node.SendMessage is AstVariablesResourceNode || node.ReceiveMessage is AstVariablesResourceNode)
            {
                return "DTSMQMessageType_Variables";
            }

            if (node.ReceiveMessage is AstStringVariableResourceNode)
            {
                return "DTSMQMessagType_StringMessageToVariable";
            }

            return "DTSMQMessageType_String";
        }
    }
}
