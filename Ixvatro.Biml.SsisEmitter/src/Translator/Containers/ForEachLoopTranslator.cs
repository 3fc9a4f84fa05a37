/*
 * Builds the shared SSIS for-each loop container that each specialised for-each translator
 * extends. It processes the common executable settings, adds container properties and variable
 * mappings, and creates a child enumerator executable. It then moves container expressions that do
 * not target a listed container-level property onto that enumerator. Callers receive the container
 * with ForEachEnumerator set and fill the enumerator's ObjectData with their own XML. The
 * enumerator's CreationName comes from a version resource keyed by the node's runtime type name,
 * so each derived node kind gets its own value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Containers
{
    internal static class ForEachLoopTranslator
    {
        public static IExecutable TranslateForEachLoop(AstForEachLoopNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container", nameof(AstForEachLoopNode), node.ScopedName);
                IContainer container = Container.CreateContainer(parentItem, context);
                // The object returned by ProcessExecutable replaces the created container; the
                // ExecutableType set afterwards is also reused as CreationName.
                container = (IContainer)ExecutableTranslator.ProcessExecutable(container, node, context);
                container.ExecutableType = "STOCK:FOREACHLOOP";

                container.Properties.Add(Utility.CreateProperty(context, container, "CreationName",  container.ExecutableType));
                // Loop iterations are emitted as running one at a time.
                container.Properties.Add(Utility.CreateProperty(context, container, "MaxConcurrent", 1));

                // The container is passed as parent item, so each mapping is created under this
                // loop.
                container.ForEachVariableMappings.AddRange(CreateForEachVariableMappings(context, node.VariableMappings, container));

                IExecutable forEachEnumerator = Model.ControlFlow.Executable.CreateExecutable(container, context);
                // One GUID serves as both ObjectName and DTSID of the enumerator.
                var generatedGuid = Utility.CreateSsisFormattedGuid();

                forEachEnumerator.Properties.Add(Utility.CreateProperty(context, forEachEnumerator, "ObjectName", generatedGuid));
                forEachEnumerator.Properties.Add(Utility.CreateProperty(context, forEachEnumerator, "DTSID", generatedGuid));
                forEachEnumerator.Properties.Add(Utility.CreateProperty(context, forEachEnumerator, "Description", String.Empty));

                // ReSharper disable once PossibleNullReferenceException
                string taskName = node.GetType().Name;
                // GetType gives the runtime type, e.g. AstForEachHdfsLoopNode rather than
                // AstForEachLoopNode, so the lookup key depends on which derived translator called
                // in.
                string creationName = context.VersionResource.GetString(taskName);

                // The property is added even when the lookup found nothing; the check below only
                // reports that case as a warning.
                forEachEnumerator.Properties.Add(Utility.CreateProperty(context, forEachEnumerator, "CreationName", creationName));

                if (creationName.IsNullOrWhiteSpace())
                {
                    context.RunnableContext.ValidationReporter.Report(node, Severity.Warning, "The task type {0} could not be found in the resource file when looking up the ID.", taskName);
                }

                container.ForEachEnumerator = forEachEnumerator as Model.ControlFlow.Executable;

                // Names of expressions that stay on the container, compared ignoring case; any
                // other name is treated as an enumerator property.
                var forEachEnumeratorPropertyNames = new HashSet< string >(
                    new[] {
                                     "DelayValidation" ,
                                     "Description" ,
                                     "Disable" ,
                                     "DisableEventHandlers" ,
                                     "FailPackageOnFailure" ,
                                     "FailParentOnFailure" ,
                                     "ForcedExecutionValue" ,
                                     "ForceExecutionResult" ,
                                     "ForceExecutionValue" ,
                                     "ForEachEnumerator" ,
                                     "IsolationLevel" ,
                                     "LocaleID" ,
                                     "LoggingMode" ,
                                     "MaximumErrorCount" ,
                                     "Name" ,
                                     "TransactionOption"
                                 }, StringComparer.OrdinalIgnoreCase );

                // Move all applicable Expressions from the container to the ForEachEnumerator
                var expressionsToRedirect = new List< PropertyExpression >();

                foreach( var expression in container.Expressions )
                {
                    // For example, an expression named "name" stays on the container, while one
                    // named FolderPath is moved.
                    if( !forEachEnumeratorPropertyNames.Contains( expression.Name ) )
                    {
                        expressionsToRedirect.Add( expression );
                    }
                }

                // Moving happens in a second pass so the container's Expressions collection is not
                // changed while it is being enumerated.
                foreach( var expression in expressionsToRedirect )
                {
                    container.Expressions.Remove( expression );
                    container.ForEachEnumerator.Expressions.Add( expression );
                }

                return container;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Converts each Biml variable mapping, in input order, into a ForEachVariableMapping. Each
        /// one gets a fresh GUID, the variable's qualified name, a value index, and the node's Note
        /// annotations as description.
        /// </summary>
        private static IEnumerable< ForEachVariableMapping > CreateForEachVariableMappings(Context context, ICollection<AstVariableParameterMappingNode> variableMappingNodes, IFrameworkItem parentItem)
        {
            var variableMappings = new List< ForEachVariableMapping >( variableMappingNodes.Count );
            var index = 0;

            foreach (var variableMapping in variableMappingNodes)
            {
                var generatedGuid = Utility.CreateSsisFormattedGuid();
                var dtsVariableMapping = ForEachVariableMapping.CreateForEachVariableMapping(parentItem, context);
                dtsVariableMapping.Properties.Add(Utility.CreateProperty(context, dtsVariableMapping, "VariableName", variableMapping.Variable.QualifiedName));

                // A numeric mapping name is used as the value index; otherwise the position
                // counter is used. The counter advances for every mapping, numeric or not: names
                // "2", "a", "b" give indexes 2, 1, 2.
                if (Int32.TryParse(variableMapping.Name, out Int32 _))
                    dtsVariableMapping.Properties.Add(Utility.CreateProperty(context, dtsVariableMapping, "ValueIndex", Convert.ToInt32(variableMapping.Name), SsisDataType.Int32));
                else
                    dtsVariableMapping.Properties.Add(Utility.CreateProperty(context, dtsVariableMapping, "ValueIndex", Convert.ToInt32(index), SsisDataType.Int32));

                dtsVariableMapping.Properties.Add(Utility.CreateProperty(context, dtsVariableMapping, "ObjectName", generatedGuid));
                dtsVariableMapping.Properties.Add(Utility.CreateProperty(context, dtsVariableMapping, "DTSID", generatedGuid));
                dtsVariableMapping.Properties.Add(Utility.CreateProperty(context, dtsVariableMapping, "Description", variableMapping.CombineAnnotations(AnnotationType.Note)));
                // Mappings get an empty CreationName, unlike the enumerator, whose CreationName is
                // looked up.
                dtsVariableMapping.Properties.Add(Utility.CreateProperty(context, dtsVariableMapping, "CreationName", String.Empty));

                index++;
                variableMappings.Add(dtsVariableMapping as ForEachVariableMapping);
            }

            // An empty input collection yields an empty list.
            return variableMappings;
        }
    }
}
