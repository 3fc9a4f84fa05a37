/*
 * Converts a Biml expression task node into an SSIS executable whose object data is an
 * ExpressionTask element with a single Expression attribute. The base executable comes from
 * ExecutableTranslator, and the surrounding log event is closed in a finally block.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    using System.Xml.Linq;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Task;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Utility.Xml;

    /// <summary>
    /// Translates a Biml ExpressionTask node into SSIS
    /// </summary>
    internal static class ExpressionTranslator
    {
        /// <summary>
        /// Adds support for Biml Expression Tasks
        /// 
        /// Biml --> Ssis
        /// </summary>
        [AstToSsisTranslator(typeof(AstExpressionTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, IR.Context context)
        {
            // Any other node type yields null.
            if (node is AstExpressionTaskNode t)
            {
                return TranslateExpressionTask(t, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Translate a expression task node to SSIS
        /// </summary>
        public static IExecutable TranslateExpressionTask(AstExpressionTaskNode node, IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent logEvent = null;

            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstExpressionTaskNode", node.ScopedName);

                IExecutable ssisTask = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                XElement task = new XElement("ExpressionTask");
                // XAttribute throws on a null value, so a missing expression is written as an
                // empty string and the attribute is always present.
                task.Add(new XAttribute("Expression", node.Expression ?? string.Empty));

                // The element is wrapped as UnencodedXml and becomes the executable's object data.
                ssisTask.ObjectData = new UnencodedXml(task);

                return ssisTask;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }
    }
}
