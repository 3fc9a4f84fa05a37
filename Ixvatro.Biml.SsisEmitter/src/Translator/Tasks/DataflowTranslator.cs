/*
 * Lowers a dataflow task node into an executable whose object data holds the pipeline XML.
 * TranslateDataflowTask builds the executable through ExecutableTranslator, puts a new
 * DataflowIdGenerator on the context and fills a Pipeline with engine and buffer settings chosen
 * by context.SsisVersion. ProcessComponents then lowers each transformation in topological order
 * and reports duplicate column names. ProcessPaths must run after it, because CreatePath finds the
 * already added components by SsisSafeName and, from Version4 on, writes the chosen path ref id
 * back into both AST path nodes. The pipeline ID and pre-Version4 path IDs come from the generator
 * shared on the context.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Ixvatro.Biml.DataflowEngine.DataflowGraphs;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Dataflow;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Task;
    using Ixvatro.Languages.Biml.Transformation;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Languages.Biml.Platform;

    /// <summary>
    /// AST to Emitter transformation of Dataflow Tasks.
    /// </summary>
    internal static class DataflowTranslator
    {
        /// <summary>
        /// The first release with the 2012 package format, as the task translators compare it.
        /// </summary>
        internal const SsisVersion SsisVersions2012 = SsisVersion.Ssis2012;

        /// <summary>
        /// Translates an AST node into an Emitter tree.
        /// </summary>
        /// <param name="node">The node to Translate.</param>
        /// <param name="parentItem">Parent item to be passed down the translation.</param>
        /// <param name="context">The IR context.</param>
        /// <returns>The translated node.</returns>
        [AstToSsisTranslator(typeof(AstDataflowTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Nodes of any other type give null rather than an exception.
            if (node is AstDataflowTaskNode n)
            {
                return TranslateDataflowTask(n, parentItem, context);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Takes an AstNode representing a Dataflow Task and Lowers it into an Emitter node
        /// that can be processed by the Dataflow LibraryRuntime
        /// </summary>
        /// <param name="node">The AstDataflowTaskNode to Translate.</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="context">The IR context.</param>
        /// <returns>The resulting Emitter node.</returns>
        public static IExecutable TranslateDataflowTask(AstDataflowTaskNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared outside the try block so the finally block can reach it.
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstDataflowTaskNode", node.ScopedName);

                // The executable is created first because the pipeline takes it as its parent
                // item, and it later receives the emitted pipeline XML as its object data.
                IExecutable location = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                // A new generator is assigned for each dataflow task and replaces any generator an
                // earlier task left on the shared context.
                context.DataflowManager = new DataflowIdGenerator(context.RunnableContext);

                Pipeline pipeline = new Pipeline((IFrameworkItem)location, context)
                {
                    ID = context.DataflowManager.NextId,
                    Name = "pipelineXml",
                    Description = "pipelineXml",
                    EngineThreads = node.EngineThreads,
                    BufferTempStoragePath = node.BufferTempStoragePath,
                    BlobTempStoragePath = node.BlobTempStoragePath,
                };

                // From Version4 on, the row count is written only when it differs from 10000, so
                // 5000 is emitted and 10000 is left unset; older versions always write it.
                if (context.SsisVersion < SsisVersion.Version4 || node.DefaultBufferMaxRows != 10000)
                {
                    pipeline.DefaultBufferMaxRows = node.DefaultBufferMaxRows;
                }

                // Same rule as the row count, compared with 10485760.
                if (context.SsisVersion < SsisVersion.Version4 || node.DefaultBufferSize != 10485760)
                {
                    pipeline.DefaultBufferSize = node.DefaultBufferSize;
                }

                // From Version4 on, only a false value is written and true is left unset; older
                // versions always write it.
                if (context.SsisVersion < SsisVersion.Version4 || !node.RunInOptimizedMode)
                {
                    pipeline.RunInOptimizedMode = node.RunInOptimizedMode;
                }

                if (context.SsisVersion >= SsisVersion.Version4)
                {
                    pipeline.Version = 1;
                }

                // Written only from Version6 on, and only when the node asks for it.
                if (context.SsisVersion >= SsisVersion.Version6 && node.AutoAdjustBufferSize)
                {
                    pipeline.AutoAdjustBufferSize = node.AutoAdjustBufferSize;
                }

                // Components must be added first, because ProcessPaths skips any input whose start
                // or end component is not found in the pipeline.
                ProcessComponents(node, context, location, pipeline);
                ProcessPaths(node, context, pipeline);

                // The emitter's namespace declaration is stripped, and element names starting with
                // Placeholder are renamed to pipeline before the text becomes object data.
                string innerTemplate = pipeline.EmitAllXml();
                innerTemplate = innerTemplate.Replace("xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"", string.Empty);
                innerTemplate = innerTemplate.Replace("<Placeholder", "<pipeline");

                location.ObjectData = new UnencodedXml(innerTemplate);
                return location;
            }
            finally
            {
                // Runs whether translation succeeds or throws, so every started log event is
                // closed.
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Takes the transformations contained in an <see cref="AstDataflowTaskNode"/>, lowers them into Components and
        /// associates the Components with the <see cref="Pipeline"/>
        /// </summary>
        /// <param name="node">The Dataflow task.</param>
        /// <param name="context">The IR context.</param>
        /// <param name="executable">The executable to lower into.</param>
        /// <param name="pipeline">The pipeline to lower into.</param>
        private static void ProcessComponents(AstDataflowTaskNode node, Context context, IExecutable executable, Pipeline pipeline)
        {
            // Topological order makes sure each upstream transformation is lowered before the
            // transformations that read from it.
            TransformationDataflowGraph graph = TransformationDataflowGraph.GetDataflowGraph(node);
            IList<IDataflowItem> topoList;
            try
            {
                // ToList forces the whole search inside the try block, so a failure during
                // enumeration is caught here rather than in the loop below.
                topoList = graph.TopologicalSearch.ToList();
            }
            catch (Exception e)
            {
                // If a cycle is found, an error naming both transformations is reported and the
                // original exception is wrapped as already reported. Otherwise the original
                // exception is rethrown unchanged.
                Tuple<IDataflowItem, IDataflowItem> firstCycle = graph.CalculateFirstCycle();

                if (firstCycle != null)
                {
                    context.RunnableContext.ValidationReporter.Report(
                        node,
                        "Transformations",
                        Severity.Error,
                        ValidationCode.None,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            @"Transformation {0} forms a cycle with Transformation {1}.",
                            ((AstNamedNode)(object)firstCycle.Item1).Name,
                            ((AstNamedNode)(object)firstCycle.Item2).Name),
                        "Please ensure that the input from each transformation does not come from another transformation which references it.");

                    throw new AlreadyReportedValidationException(e);
                }

                throw;
            }

            foreach (AstTransformationNode trans in topoList)
            {
                // Sources, Union All and custom components are exempt. Any other transformation
                // with an input lacking an OutputPath is reported and not lowered, so it stays out
                // of the pipeline and ProcessPaths later skips its paths.
                if (!(trans is AstSourceTransformationNode || trans is AstUnionAllNode || trans is AstCustomComponentNode) && trans.DataflowInputs.Any(item => item.OutputPath == null))
                {
                    context.RunnableContext.ValidationReporter.Report(
                        trans,
                        "InputPath",
                        Severity.Error,
                        ValidationCode.DataflowTransformationPathNull,
                        string.Format(
                        CultureInfo.InvariantCulture,
                        @"Component {0} of type {1} in Dataflow {2} does not have all inputs assigned.",
                        trans.Name,
                        trans.GetType().Name,
                        executable.Name),
                        @"Ensure that the component has an input mapped to it.");

                    continue;
                }

                // Lower picks a translator by node type. A null result means none was found, and
                // the transformation is reported and left out of the pipeline.
                Component newItem = TranslatorManagement.Lower<Component>(trans, pipeline, context);

                if (newItem == null)
                {
                    context.RunnableContext.ValidationReporter.Report(
                       Severity.Error,
                       @"No translator was found for the component {0} of type {1} in Dataflow {2}.",
                       trans.Name,
                       trans.GetType().Name,
                       executable.Name);
                    continue;
                }

                // The component is added before the column checks, so one with duplicate names
                // still stays in the pipeline; duplicates only produce errors.
                pipeline.components.Add(newItem);

                foreach (Output op in newItem.outputs)
                {
                    CheckForDuplicateColumnNames(context, executable, op, trans);
                }

                foreach (Input ip in newItem.inputs)
                {
                    CheckForDuplicateColumnNames(context, executable, ip, trans);
                }
            }
        }

        /// <summary>
        /// Reports each column name that appears more than once on one output or input, and each
        /// duplicate external metadata column name. Input columns with blank names are ignored,
        /// while output and external columns are grouped as they are. For example, output columns
        /// A, B, A report A once. For a path that is neither an Output nor an Input, duplicates
        /// stays null and nothing is checked, external columns included.
        /// </summary>
        private static void CheckForDuplicateColumnNames(
            Context context,
            IExecutable executable,
            InputOutputBase path,
            AstTransformationNode transformation)
        {
            IEnumerable<string> duplicates = null;
            string pathType = string.Empty;

            if (path is Output op)
            {
                // The query is lazy and is only enumerated in the reporting loop below.
                duplicates = op.outputColumns.GroupBy(i => i.Name).Where(i => i.Count() > 1).Select(i => i.Key);
                pathType = "ouput";
            }

            if (path is Input inp)
            {
                duplicates = inp.inputColumns.Where(i => !i.Name.IsNullOrWhiteSpace()).GroupBy(i => i.Name).Where(i => i.Count() > 1).Select(i => i.Key);
                pathType = "input";
            }

            if (duplicates != null)
            {
                foreach (string duplicate in duplicates)
                {
                    OnDuplicateColumnName(context, executable, path, transformation, pathType, "column", duplicate);
                }

                // External metadata is optional on a path, so it is checked only when present.
                if (path.ExternalMetadataColumns != null)
                {
                    foreach (string duplicate in path.ExternalMetadataColumns.Columns.GroupBy(i => i.Name).Where(i => i.Count() > 1).Select(i => i.Key))
                    {
                        OnDuplicateColumnName(context, executable, path, transformation, pathType, "external column", duplicate);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the duplicate-name error message and reports it against the transformation. For
        /// the four error column names it appends a hint. From Version6 on the hint names all four
        /// columns, and before Version6 only ErrorCode and ErrorColumn.
        /// </summary>
        private static void OnDuplicateColumnName(
            Context context,
            IExecutable executable,
            InputOutputBase path,
            AstTransformationNode transformation,
            string pathType,
            string columnType,
            string duplicateColumnName)
        {
            string message = string.Format(
                        CultureInfo.InvariantCulture,
                        @"Component {0} of type {1} in Dataflow {2} has duplicate {3} reference with name '{4}' on {5} '{6}'.",
                        transformation.Name,
                        transformation.GetType().Name,
                        executable.Name,
                        columnType,
                        duplicateColumnName,
                        pathType,
                        path.Name);

            if (duplicateColumnName == "ErrorCode" || duplicateColumnName == "ErrorColumn" || duplicateColumnName == "ErrorCode - Description" || duplicateColumnName == "ErrorColumn - Description")
            {
                if (context.SsisVersion >= SsisVersion.Version6)
                {
                    message += " This may be due to the 'ErrorCode', 'ErrorColumn', 'ErrorCode - Description', and 'ErrorColumn - Description' columns that are automatically added to error output paths by SSIS.";
                }
                else
                {
                    message += " This may be due to the 'ErrorCode' and 'ErrorColumn' columns that are automatically added to error output paths by SSIS.";
                }
            }

            context.RunnableContext.ValidationReporter.Report(
                transformation,
                Severity.Error,
                message,
                @"Ensure that all column names are unique.");
        }

        /// <summary>
        /// Creates the path from outputNode's component to inputNode's component. From Version4 on,
        /// the ref id is made unique within the pipeline by appending a counter: if X is taken it
        /// tries X1, then X2, and so on. The chosen id is stored on both AST nodes, and the start
        /// and end ids are resolved by ref id. Before Version4, the path takes a numeric ID from
        /// the generator, and the ids are resolved by name.
        /// </summary>
        private static Path CreatePath(AstDataflowInputPathNode inputNode, AstDataflowOutputPathNode outputNode, Pipeline parentItem, Context context)
        {
            Component startComponent = parentItem.GetComponent(outputNode.Transformation.SsisSafeName);
            Component endComponent = parentItem.GetComponent(inputNode.Transformation.SsisSafeName);

            Path path = new Path(parentItem, context)
            {
                Name = inputNode.Name,
                Description = string.Empty,
            };

            if (context.SsisVersion >= SsisVersion.Version4)
            {
                int count = 1;
                string candidateRefId = path.RefId;
                // Only paths already added to the pipeline are compared, so uniqueness depends on
                // the order in which ProcessPaths creates them.
                while (parentItem.paths.Any(p => p.EmitRefId == candidateRefId))
                {
                    candidateRefId = path.RefId + count;
                    count++;
                }

                path.EmitRefId = candidateRefId;
                inputNode.PipelinePathRefId = candidateRefId;
                outputNode.PipelinePathRefId = candidateRefId;

                path.StartId = startComponent.GetOutputId(outputNode.RefId);
                path.EndId = endComponent.GetInputId(inputNode.RefId, context.SsisVersion);
            }
            else
            {
                path.ID = context.DataflowManager.NextId;
                path.StartId = startComponent.GetOutputId(outputNode.Name);
                path.EndId = endComponent.GetInputId(inputNode.Name, context.SsisVersion);
            }

            // A start or end id of "0" means the lookup did not match. It is reported only as a
            // warning, and the path is still returned and added.
            if (path.StartId == "0")
            {
                context.RunnableContext.ValidationReporter.Report(
                    Severity.Warning,
                    @"An output named {0} could not be found on component {1} of type {2}.",
                    outputNode.Name,
                    startComponent.Name,
                    startComponent.GetType().Name);
            }

            if (path.EndId == "0")
            {
                context.RunnableContext.ValidationReporter.Report(
                    Severity.Warning,
                    @"An input named {0} could not be found on component {1} of type {2}.",
                    inputNode.Name,
                    endComponent.Name,
                    endComponent.GetType().Name);
            }

            return path;
        }

        /// <summary>
        /// Takes the List of paths contained in an AstDataflowTaskBase node, converts them into
        /// Emitter Paths and associates the Paths with the Emitter Dataflow
        /// </summary>
        /// <param name="node">The node to add the paths to.</param>
        /// <param name="context">The context to use.</param>
        /// <param name="pipeline">The pipeline to add the paths to.</param>
        private static void ProcessPaths(AstDataflowTaskNode node, Context context, Pipeline pipeline)
        {
            // Paths are created in the order of node.Transformations and their inputs, not in
            // topological order, which also fixes the counter suffixes chosen in CreatePath.
            foreach (AstTransformationNode trans in node.Transformations)
            {
                foreach (AstDataflowInputPathNode inputPath in trans.DataflowInputs)
                {
                    // The implicit input sentinel, inputs with no OutputPath and inputs whose end
                    // components were left out of the pipeline produce no path.
                    if (inputPath == AstTransformationNode.ImplicitInputPath || inputPath.OutputPath == null)
                    {
                        continue;
                    }

                    // Both components must exist, since CreatePath calls methods on them without a
                    // null check.
                    if (pipeline.GetComponent(inputPath.OutputPath.Transformation.SsisSafeName) == null || pipeline.GetComponent(inputPath.Transformation.SsisSafeName) == null)
                    {
                        continue;
                    }

                    pipeline.paths.Add(CreatePath(inputPath, inputPath.OutputPath, pipeline, context));
                }
            }
        }
    }
}
