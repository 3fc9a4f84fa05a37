/*
 * Converts a Biml CDC control task node into an SSIS executable whose object data is a
 * CDCControlTask element, written as a string. The base executable comes from
 * ExecutableTranslator. A StringBuilder then gathers every attribute in a fixed order, and the
 * text is wrapped as UnencodedXml. The state connection, name and table are resolved only when
 * automatic state persistence is on, and they are emitted as empty strings otherwise.
 */
using System.Globalization;
using System.Text;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Data;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    /// <summary>
    /// Registered for AstCdcControlTaskNode through the attribute on Translate.
    /// </summary>
    public static class CdcControlTranslator
    {
        /// <summary>
        /// Translation method
        /// </summary>
        [AstToSsisTranslator(typeof(AstCdcControlTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Any other node type yields null.
            if (node is AstCdcControlTaskNode taskNode)
                return TranslateCdcControlTask(taskNode, parentItem, context);

            return null;
        }
        /// <summary>
        /// Translate a CdcControl task node to SSIS
        /// </summary>
        public static IExecutable TranslateCdcControlTask(AstCdcControlTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;

            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstCdcControlTaskNode", node.ScopedName);

                // Unlike the third-party tasks, this one uses the overload with no explicit
                // creation name.
                IExecutable executable = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                // Each attribute is appended with two leading spaces, and the element is closed as
                // a self-closing tag at the end.
                StringBuilder sb = new StringBuilder();
                sb.Append("<CDCControlTask ");

                var connectionId = Utility.LookupConnection(context, parentItem, node.Connection.Name);

                // Holds the resolved connection id, not the connection name.
                sb.AppendFormat(CultureInfo.InvariantCulture, "  Connection=\"{0}\"", connectionId);

                // The enum is formatted by its member name.
                sb.AppendFormat(CultureInfo.InvariantCulture, "  TaskOperation=\"{0}\"", node.ControlOperation);

                //If a CDC Start LSN has been specified, then set it on task
                if (node.ControlOperation == CdcControlOperation.MarkCdcStart && !node.CdcStartLsn.IsNullOrWhiteSpace())
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  OperationParameter=\"{0}\"", node.CdcStartLsn);
                }
                else
                {
                    // Every other operation, and MarkCdcStart with a blank LSN, still writes the
                    // attribute, as an empty string.
                    sb.Append("  OperationParameter=\"\"");
                }

                // The state variable is written by its qualified name.
                sb.AppendFormat(CultureInfo.InvariantCulture, "  StateVariable=\"{0}\"", node.StateVariable.QualifiedName);
                // The bool is formatted as "True" or "False".
                sb.AppendFormat(CultureInfo.InvariantCulture, "  AutomaticStatePersistence=\"{0}\"", node.AutomaticStatePersistence);

                // These stay empty when automatic persistence is off, but the three attributes are
                // written either way.
                string StateConnection = string.Empty;
                string StateName = string.Empty;
                string StateTable = string.Empty;

                if (node.AutomaticStatePersistence)
                {
                    // With no StateConnection, the task's own connection name is passed to the
                    // lookup.
                    StateConnection = Utility.LookupConnection(context, parentItem, node.StateConnection == null ? node.Connection.Name : node.StateConnection.Name);
                    // With no StateName, this uses the variable's plain Name, not the
                    // QualifiedName used for the StateVariable attribute.
                    StateName = node.StateName != null ? node.StateName : node.StateVariable.Name;
                    // The state table resource is resolved in its name form, and only its
                    // ResourceValue is kept.
                    StateTable = TaskResourceTranslator.ToTaskSource(context, node.StateTable, executable, ObjectReturnType.ReturnName).ResourceValue;
                }

                sb.AppendFormat(CultureInfo.InvariantCulture, "  StateConnection=\"{0}\"", StateConnection);
                sb.AppendFormat(CultureInfo.InvariantCulture, "  StateName=\"{0}\"", StateName);
                sb.AppendFormat(CultureInfo.InvariantCulture, "  StateTable=\"{0}\"", StateTable);

                sb.AppendFormat(CultureInfo.InvariantCulture, "  CommandTimeout=\"{0}\"", node.Timeout);

                sb.AppendFormat(CultureInfo.InvariantCulture, "  ChangeDetectionRetryInterval=\"{0}\"", node.ChangeDetectionRetryInterval);
                sb.AppendFormat(CultureInfo.InvariantCulture, "  ChangeDetectionTimeout=\"{0}\"", node.ChangeDetectionTimeout);

                sb.AppendFormat(CultureInfo.InvariantCulture, "  />");

                // The assembled markup string becomes the executable's object data.
                executable.ObjectData = new UnencodedXml(sb.ToString());
                return executable;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }
    }
}
