/*
 * Builds a for-each loop over XML node lists. ForEachLoopTranslator creates the container and
 * enumerator. The node's document source and its outer and inner XPath sources are each resolved
 * into a resource type and value, then written as attributes of an FEENODELIST element, together
 * with the enumeration and inner element types. That element becomes the enumerator's ObjectData.
 * No license or version check is done.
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
    internal static class ForEachNodeListLoopTranslator
    {
        [AstToSsisTranslator(typeof(AstForEachNodeListLoopNode))]
        public static Model.Interfaces.IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Non-matching node types return null.
            if (node is AstForEachNodeListLoopNode typed) return TranslateForEachNodeListLoop(typed, parentItem, context);
            return null;
        }

        public static IExecutable TranslateForEachNodeListLoop(AstForEachNodeListLoopNode node,  IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container", nameof(AstForEachNodeListLoopNode), node.ScopedName);

		        IContainer container = (IContainer)ForEachLoopTranslator.TranslateForEachLoop(node, parentItem, context);
                Model.ControlFlow.Executable forEachEnumerator = container.ForEachEnumerator;

                // All three sources are resolved against the new container with the same
                // ObjectReturnType.ReturnName setting, so the container must exist first.
                var source = TaskResourceTranslator.ToTaskSource(context, node.Source, container, ObjectReturnType.ReturnName);
                var outerXPathSource = TaskResourceTranslator.ToTaskSource(context, node.OuterXPathSource, container, ObjectReturnType.ReturnName);
                var innerXPathSource = TaskResourceTranslator.ToTaskSource(context, node.InnerXPathSource, container, ObjectReturnType.ReturnName);

                var objectDataRoot = new XElement("FEENODELIST");
                // EnumerationType and InnerElementType come straight from the node; each of the
                // three sources contributes a paired type and value attribute.
                objectDataRoot.Add(new XAttribute("EnumerationType", node.EnumerationType));
                objectDataRoot.Add(new XAttribute("OuterXPathSourceType", outerXPathSource.ResourceType));
                objectDataRoot.Add(new XAttribute("OuterXPathString", outerXPathSource.ResourceValue));
                objectDataRoot.Add(new XAttribute("InnerElementType", node.InnerElementType));
                objectDataRoot.Add(new XAttribute("InnerXPathSourceType", innerXPathSource.ResourceType));
                objectDataRoot.Add(new XAttribute("InnerXPathString", innerXPathSource.ResourceValue));
                objectDataRoot.Add(new XAttribute("SourceType", source.ResourceType));
                objectDataRoot.Add(new XAttribute("SourceDocument", source.ResourceValue));
                // Replaces whatever ObjectData the base translator left on the enumerator.
                forEachEnumerator.ObjectData = new UnencodedXml(objectDataRoot);

                return container;
            }
            finally
            {
                // Closes the log entry on both normal return and exception.
                logEvent.LogEnd();
            }
        }
    }
}
