/*
 * Turns a Biml balanced data distributor node into an SSIS component with one input and a set of
 * outputs that all refer back to that input. The untyped entry point is registered for the node
 * type through the translator attribute and forwards to the typed overload. The typed overload
 * builds the component and its input, then appends one extra output path with an unused "OutputN"
 * name to the node itself. It then translates every output path and applies error handling last.
 * Because the extra path is added to node.OutputPaths, each call on the same node adds one more
 * path.
 */
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Collections;
namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms;

internal static class BalancedDataDistributorTranslator
{
    [AstToSsisTranslator(typeof(AstBalancedDataDistributorNode))]
    public static Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        // Any other node type leaves this null, and the method returns null.
        var balancedDataDistributorNode = node as AstBalancedDataDistributorNode;

        return balancedDataDistributorNode != null ? Translate(balancedDataDistributorNode, parentItem, context) : null;
    }

    public static Component Translate(AstBalancedDataDistributorNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        using var eventlog = Ixvatro.Utility.Logging.LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstBalancedDataDistributorNode", node.ScopedName);

        var component = ComponentTranslator.CreateComponent(parentItem, node, "BalancedDataDistributor", context);

        component.UsesDispositions = false;

        var inputPath = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
        inputPath.HasSideEffects = false;

        component.inputs.Add(inputPath);

        // The search starts one past the path count. For example, with paths "Output1" and
        // "Output2" the first candidate is "Output3". If a path is already named "Output3", the
        // counter moves to 4, and so on until a free name is found.
        var outputCounter = node.OutputPaths.Count + 1;
        var outputName = "Output{0}";

        var isNameAlreadyUsed = true;

        while (isNameAlreadyUsed)
        {
            var workingName = string.Format(CultureInfo.InvariantCulture, outputName, outputCounter);

            if (!node.OutputPaths.Any(item => item.Name == workingName))
            {
                isNameAlreadyUsed = false;
                outputName = workingName;
            }
            else
            {
                outputCounter++;
            }
        }

        // Adding the path before the loop means it is translated along with the existing paths.
        node.OutputPaths.Add(new AstDataflowOutputPathNode(node) { Name = outputName });

        foreach (var outputPathNode in node.OutputPaths)
        {
            var output = ComponentTranslator.TranslateOutput(outputPathNode, component, context);
            // From SSIS 2012 on, the input is referenced by its RefId; earlier versions use its
            // numeric ID formatted with the invariant culture.
            output.SynchronousInputId = (context.SsisVersion >= SsisVersion.Ssis2012) ? inputPath.RefId : inputPath.ID.ToString(CultureInfo.InvariantCulture);
            output.DeleteOutputOnPathDetached = true;
            // An output counts as dangling when no input path references it.
            output.Dangling = !outputPathNode.References.Any(item => item.ReferencingItem is AstDataflowInputPathNode);
            // Every output is placed in exclusion group 1.
            output.ExclusionGroup = 1;

            component.outputs.Add(output);
        }

        ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

        return component;
    }
}
