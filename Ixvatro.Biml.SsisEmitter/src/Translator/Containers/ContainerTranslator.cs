/*
 * Turns a Biml container task node into an SSIS sequence executable, and lowers a container's
 * child tasks and their precedence constraints into an SSIS container. The attributed Translate
 * overload is the entry point the attribute-driven dispatcher calls. It type-checks the node and
 * passes it to the typed overload, which creates the container, runs the shared executable
 * processing on it and then stamps the sequence type. ToSsisModel makes two passes over the child
 * tasks. The first lowers each task into the container, and also into an optional designer
 * container. The second adds precedence constraints, so they are added only after all child
 * executables.
 */
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;
using AstNode = Ixvatro.Languages.Biml.AstNode;

namespace Ixvatro.Biml.SsisEmitter.Translator.Containers
{
  internal static class ContainerTranslator
  {
    /// <summary>
    /// Registered for AstContainerTaskNode; a node of any other type yields null instead of a
    /// translation.
    /// </summary>
    [AstToSsisTranslator(typeof(AstContainerTaskNode))]
    public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
    {
      if (node is AstContainerTaskNode n) return Translate(n, parentItem, context);
      return null;
    }

    public static IExecutable Translate(AstContainerTaskNode node, IFrameworkItem parentItem,
        Context context)
    {
      LogEvent logEvent = null;
      try
      {
        logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container",
            nameof(AstContainerTaskNode), node.ScopedName);
        var container = Container.CreateContainer(parentItem, context);

        // Pass along to sequence container as Sequence is the same
        container = (IContainer)ExecutableTranslator.ProcessExecutable(container, node, context);

        // ExecutableType is assigned after ProcessExecutable, so any value set there is replaced,
        // and the CreationName property is then taken from it.
        container.ExecutableType = "STOCK:SEQUENCE";
        container.Properties.Add(Utility.CreateProperty(context, container, "CreationName", container.ExecutableType));

        return container;
      }
      finally
      {
        logEvent.LogEnd();
      }
    }

    public static IContainer ToSsisModel(IContainer container, AstContainerTaskBaseNode containerNode, Context context,
                                         Container     designerContainer)
    {
        foreach (AstTaskNode task in containerNode.Tasks)
        {
            // Each child task is lowered through the dispatcher by its runtime type; a null result
            // means no translator is registered for that type.
            var executable = TranslatorManagement.Lower<Executable>(task, container, context);

            if (executable != null)
            {                
                container.Executables.Add(executable);

                if (designerContainer != null)
                {
                    // When a designer container is given, it receives the result of Duplicate
                    // called with itself as the argument.
                    designerContainer.Executables.Add(executable.Duplicate(designerContainer) as Executable);
                }
            }
            else
            {
                // A task with no translator is only reported as a warning; it is left out and the
                // loop continues with the next task.
                context.RunnableContext.ValidationReporter.Report(Severity.Warning, "No translator was found for the task {0} of type {1} in container {2}.", task.Name, task.GetType().Name, containerNode.Name);
            }
        }
        
        // Tasks whose PrecedenceConstraints is null are skipped.
        foreach (AstTaskNode task in containerNode.Tasks.Where(item => item.PrecedenceConstraints != null))
        {
            // Inputs are walked from last to first, so for inputs [a, b, c] the constraints are
            // added as c, b, a.
            for (int i = task.PrecedenceConstraints.Inputs.Count - 1; i >= 0; i--)
            {
                container.PrecedenceConstraints.Add(PrecedenceConstraintTranslator.ToSsisModel(task.PrecedenceConstraints, task.PrecedenceConstraints.Inputs[i], container, context) as PrecedenceConstraint);
            }
        }

        return container;       
    }
  }
}
