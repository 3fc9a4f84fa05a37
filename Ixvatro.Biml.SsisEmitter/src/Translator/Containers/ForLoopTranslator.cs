/*
 * Builds an SSIS for-loop container. After the common executable processing, it sets the stock
 * for-loop type, single concurrency and the three loop expressions taken from the node. Unlike the
 * for-each translators, it creates no enumerator and no variable mappings.
 */
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Biml.SsisEmitter.IR;

namespace Ixvatro.Biml.SsisEmitter.Translator.Containers
{
    internal static class ForLoopTranslator
    {
        [AstToSsisTranslator(typeof(AstForLoopContainerTaskNode))]
        public static Model.Interfaces.IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Here typed has the static type AstForLoopContainerTaskNode, so this calls the
            // overload below, not this method again; other node types return null.
            if (node is AstForLoopContainerTaskNode typed) return Translate(typed, parentItem, context);
            return null;
        }

        public static IExecutable Translate(AstForLoopContainerTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container", nameof(AstForLoopContainerTaskNode), node.ScopedName);
                IContainer container = Container.CreateContainer(parentItem, context);

                // The container returned by ProcessExecutable replaces the one created, and all
                // later properties are added to it.
                container = (IContainer)ExecutableTranslator.ProcessExecutable(container, node, context);
                container.ExecutableType = "STOCK:FORLOOP";

                container.Properties.Add(
                    Utility.CreateProperty(context, container, "CreationName", container.ExecutableType));
                container.Properties.Add(Utility.CreateProperty(context, container, "MaxConcurrent", 1));
                // The initializer, test and counting expressions map to InitExpression,
                // EvalExpression and AssignExpression, copied as given.
                container.Properties.Add(Utility.CreateProperty(context, container, "InitExpression", node.InitializerExpression));
                container.Properties.Add(Utility.CreateProperty(context, container, "EvalExpression", node.LoopTestExpression));
                container.Properties.Add(Utility.CreateProperty(context, container, "AssignExpression", node.CountingExpression));

                return container;
            }
            finally
            {
                // Closes the log entry whether translation succeeds or throws.
                logEvent.LogEnd();
            }
        }
    }
}
