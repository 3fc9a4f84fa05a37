/*
 * Builds a for-each loop container that iterates over a variable. The shared ForEachLoopTranslator
 * creates the container and enumerator, and this code only replaces the enumerator's ObjectData
 * with an FEEFVE element naming the variable. No license or SSIS version check is made here,
 * unlike the ADLS Gen2 and HDFS variants.
 */
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Containers
{
    internal static class ForEachFromVariableTranslator
    {
        [AstToSsisTranslator(typeof(AstForEachFromVariableLoopNode))]
        public static Model.Interfaces.IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Only AstForEachFromVariableLoopNode is translated; other nodes return null.
            if (node is AstForEachFromVariableLoopNode typed) return TranslateForEachFromVariableLoop(typed, parentItem, context);
            return null;
        }

        public static IExecutable TranslateForEachFromVariableLoop(AstForEachFromVariableLoopNode node,  IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container", nameof(AstForEachFromVariableLoopNode), node.ScopedName);

                IContainer container = (IContainer)ForEachLoopTranslator.TranslateForEachLoop(node, parentItem, context);
                Model.ControlFlow.Executable forEachEnumerator = container.ForEachEnumerator;

                var objectDataRoot = new XElement("FEEFVE");
                // QualifiedName is written, the same form the base translator uses for
                // VariableName in each variable mapping.
                objectDataRoot.Add(new XAttribute("VariableName", node.Variable.QualifiedName));

                forEachEnumerator.ObjectData = new UnencodedXml(objectDataRoot);

                return container;
            }
            finally
            {
                // Runs on success and on exceptions alike, closing the log entry opened above.
                logEvent.LogEnd();
            }
        }
    }
}
