/*
 * Converts a Biml custom task node into an SSIS executable. The creation name and task contact
 * come from the node, and the node's ObjectData is passed through unchanged as UnencodedXml, so no
 * task XML is built here.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Task;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Utility.Xml;

    /// <summary>
    /// Translates a Biml CustomTask node into SSIS
    /// </summary>
    internal static class CustomTaskTranslator
    {
        /// <summary>
        /// Adds support for Biml Custom Tasks
        /// 
        /// Biml --> Ssis
        /// </summary>
        [AstToSsisTranslator(typeof(AstCustomTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, IR.Context context)
        {
            // Any other node type yields null.
            if (node is AstCustomTaskNode t)
            {
                return TranslateCustomTask(t, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Translation method
        /// </summary>
        public static IExecutable TranslateCustomTask(AstCustomTaskNode node, IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent logEvent = null;

            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstCustomTaskNode", node.ScopedName);

                // The creation name and contact are whatever the node supplies.
                IExecutable executable = ExecutableTranslator.TranslateTaskNode(node, node.CreationName, node.TaskContact, parentItem, context);
                // The node's object data is used verbatim; its content is not checked or built
                // here.
                executable.ObjectData = new UnencodedXml(node.ObjectData);

                return executable;
            }
            finally
            {
                // Runs on both return and exception.
                logEvent.LogEnd();
            }
        }
    }
}
