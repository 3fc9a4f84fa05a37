/*
 * Keeps lookup tables that tie emitted data-flow objects (inputs, outputs and output columns) to
 * their Biml path nodes and to lineage ids, and hands out sequential integer ids. Emission code
 * registers each input, output and output column through the RegisterMapping overloads. Later
 * lookups use these tables to find which upstream columns an input can see and which lineage id a
 * column name refers to. GetAvailableOutputColumns and GetLineageId walk upstream the same way:
 * input to its Biml input path, to the connected output path, to the registered Output, and then,
 * while that output is synchronous, on to the input it is synchronous with. Problems are reported
 * through the runnable context's validation reporter, and lookups of unregistered items throw from
 * the dictionary indexers.
 */
namespace Ixvatro.Biml.SsisEmitter.IR
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Flow.FlowFramework;
    using Flow.FlowFramework.Engine.Kernel;
    using Flow.FlowFramework.Model;
    using Flow.FlowFramework.Validation;
    using Languages.Biml.Transformation;
    using Languages.SsisGrammar;
    using Model;
    using Model.Dataflow;

    public class DataflowIdGenerator
    {
        private readonly RunnableContext _runnableContext;

        /// <summary>
        /// Maps each emitter object to its Biml path node: inputs map to input path nodes and
        /// outputs to output path nodes, and the upstream walks cast on that basis.
        /// </summary>
        private readonly Dictionary<AstNode, Languages.Biml.AstNode> _emitterToBimlCache;
        /// <summary>
        /// Reverse map from a Biml output path node to the emitted Output, read only by GetOutput.
        /// </summary>
        private readonly Dictionary<AstDataflowOutputPathNode, Output> _bimlToEmitterCache;

        /// <summary>
        /// Keyed so that an output's SynchronousInputId can be looked up: by RefId from SSIS 2012
        /// on, and by the numeric ID as invariant text before that.
        /// </summary>
        private readonly Dictionary<string, Input> _inputByLineageIdCache;
        /// <summary>
        /// Component name to column name to lineage id, using the default case-sensitive comparison
        /// at both levels.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _lineageIdByQualifiedName;
        private readonly Dictionary<string, OutputColumn> _outputColumnByLineageId;

        /// <summary>
        /// Case-insensitive comparer used only to detect duplicate column names in
        /// GetAvailableOutputColumns.
        /// </summary>
        StringComparer _nameComparer = StringComparer.OrdinalIgnoreCase;

        public DataflowIdGenerator(RunnableContext runnableContext)
        {
            this._runnableContext = runnableContext;

            this._emitterToBimlCache = new Dictionary<AstNode, Languages.Biml.AstNode>();
            this._bimlToEmitterCache = new Dictionary<AstDataflowOutputPathNode, Output>();
            this._inputByLineageIdCache = new Dictionary<string, Input>();
            this._lineageIdByQualifiedName = new Dictionary<string, Dictionary<string, string>>();
            this._outputColumnByLineageId = new Dictionary<string, OutputColumn>();

            this._currentId = 0;
        }

        /// <summary>
        /// Post-increment: the first read returns 0, the next returns 1, and so on, and every read
        /// advances the counter.
        /// </summary>
        public int NextId
        {
            get { return this._currentId++; }
        }

        private int _currentId;

        public void RegisterMapping(Languages.Biml.Platform.SsisVersion ssisVersion, Input input, AstDataflowInputPathNode astDataflowInputPathNode)
        {
            // A later registration with the same key replaces the earlier one.
            if (ssisVersion >= Languages.Biml.Platform.SsisVersion.Ssis2012)
            {
                this._inputByLineageIdCache[input.RefId] = input;
            }
            else
            {
                this._inputByLineageIdCache[input.ID.ToString(CultureInfo.InvariantCulture)] = input;
            }

            this._emitterToBimlCache[input] = astDataflowInputPathNode;
        }

        public void RegisterMapping(Output output, AstDataflowOutputPathNode astDataflowOutputPathNode)
        {
            this._emitterToBimlCache[output] = astDataflowOutputPathNode;
            this._bimlToEmitterCache[astDataflowOutputPathNode] = output;
        }

        public void RegisterMapping(OutputColumn outputColumn)
        {
            var lineageId = outputColumn.LineageId;
            // Columns without an enclosing Component are not registered, so neither a qualified
            // lookup nor GetOutputColumn will find them.
            var owner = outputColumn.FirstParent<Component>();

            if (owner != null)
            {
                if (!this._lineageIdByQualifiedName.ContainsKey(owner.Name))
                {
                    this._lineageIdByQualifiedName.Add(owner.Name, new Dictionary<string, string>());
                }

                // A repeated column name within one component overwrites the earlier lineage id.
                this._lineageIdByQualifiedName[owner.Name][outputColumn.Name] = lineageId;

                this._outputColumnByLineageId[outputColumn.LineageId] = outputColumn;
            }
        }

        /// <summary>
        /// Collects columns nearest-upstream first. Example: a destination input fed by a
        /// synchronous component's output, whose SynchronousInputId names that component's input,
        /// which in turn is fed by a source output. The result is the component output's columns
        /// followed by the source output's columns.
        /// </summary>
        public IEnumerable<OutputColumn> GetAvailableOutputColumns(Input inputContext)
        {
            var availableOutputColumns = new List<OutputColumn>();
            var uniqueInputNames = new HashSet<string>(_nameComparer);

            Input nextInput = inputContext;

            while (nextInput != null)
            {
                var inputPathNode = (AstDataflowInputPathNode)this._emitterToBimlCache[nextInput];
                var outputPathNode = inputPathNode.OutputPath;
                // inputContext rather than nextInput is passed, so any missing-output error is
                // labeled with the input the caller started from.
                var output = GetOutput(inputContext, outputPathNode);
                
                foreach (var outputColumn in output.outputColumns)
                {
                    availableOutputColumns.Add(outputColumn);

                    // Duplicates are compared case-insensitively across the whole walk. They are
                    // still added to the result and only trigger a Message-severity report.
                    if(!uniqueInputNames.Add(outputColumn.Name))
                    {
                        IFrameworkItem frameworkItem = inputContext.Component ?? (IFrameworkItem) inputContext;

                        var prepend = inputContext.Component != null
                                          ? "Component " + inputContext.Component.Name + ": "
                                          : string.Empty;

                        var description = string.Format(CultureInfo.InvariantCulture, "{0}Input contains multiple columns named {1}. This can result in undefined behavior in Biml.", prepend, outputColumn.Name);
                        var solution = "Please rename columns to make them unique in the Data Flow.";

                        this._runnableContext.ValidationReporter.Report(frameworkItem, null, Severity.Message, ValidationCode.DescribedIssue, description, solution);                        
                    }
                }

                // A null or "0" SynchronousInputId ends the walk. Any other value must be a
                // registered key, or the indexer throws KeyNotFoundException.
                if (output.SynchronousInputId == null || output.SynchronousInputId == "0")
                {
                    nextInput = null;
                }
                else
                {
                    nextInput = this._inputByLineageIdCache[output.SynchronousInputId];
                }
            }

            return availableOutputColumns;
        }

        private Output GetOutput(Input inputContext, AstDataflowOutputPathNode astDataflowOutputPathNode)
        {
            Output output;

            // The error is reported before the throw, so the validation output records it even if
            // the caller catches the ArgumentException.
            if (!this._bimlToEmitterCache.TryGetValue(astDataflowOutputPathNode, out output))
            {
                var frameworkItem = inputContext.Component ?? (IFrameworkItem)inputContext;

                var description = string.Format(CultureInfo.InvariantCulture, "{0} Input references output {1}, which is not found in the existing outputs in the data flow.", frameworkItem.ItemLabel, astDataflowOutputPathNode.ItemLabel);
                var solution = "Please verify that input paths are mapped to valid outputs.";

                this._runnableContext.ValidationReporter.Report(frameworkItem, null, Severity.Error, ValidationCode.MissingItemMetadata, description, solution);

                throw new ArgumentException(description, "astDataflowOutputPathNode");
            }

            return output;
        }

        /// <summary>
        /// Returns null for a lineage id that was never registered through
        /// RegisterMapping(OutputColumn).
        /// </summary>
        public OutputColumn GetOutputColumn(string lineageId)
        {
            if(this._outputColumnByLineageId.ContainsKey(lineageId))
            {
                return this._outputColumnByLineageId[lineageId];
            }

            return null;
        }

        /// <summary>
        /// Matches column names case-insensitively.
        /// </summary>
        public string GetLineageId(string identifierExpression, Input inputContext)
        {
            return GetLineageId(identifierExpression, inputContext, false);
        }

        public string GetLineageId(string identifierExpression, Input inputContext, bool matchCase)
        {
            SsisColumn column = Expression.ParseIdentifierString(identifierExpression);

            // A component-qualified identifier skips the walk and indexes the name map directly.
            // In that branch matchCase is ignored, and an unknown component or column throws
            // KeyNotFoundException.
            if (!string.IsNullOrEmpty(column.Component))
            {
                return this._lineageIdByQualifiedName[column.Component][column.Name];
            }
            else
            {
                var nextInput = inputContext;

                while (nextInput != null)
                {
                    var inputPathNode = (AstDataflowInputPathNode)this._emitterToBimlCache[nextInput];
                    var outputPathNode = inputPathNode.OutputPath;
                    var output = GetOutput(inputContext, outputPathNode);

                    // The first name match wins, so a column on a nearer output hides a same-named
                    // column further upstream.
                    foreach (var outputColumn in output.outputColumns)
                    {
                        if (outputColumn.Name.Equals(column.Name,matchCase? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                        {
                            return outputColumn.LineageId;
                        }
                    }
                    
                    if(output.SynchronousInputId == null || output.SynchronousInputId == "0")
                    {
                        nextInput = null;
                    }
                    else
                    {
                        nextInput = this._inputByLineageIdCache[output.SynchronousInputId];
                    }
                }

                // When nothing upstream matches, this reports a Warning and returns the string
                // "-1" in place of a lineage id, so callers get a value rather than an exception.
                IFrameworkItem frameworkItem = inputContext.Component ?? (IFrameworkItem) inputContext;
                string description = string.Format(CultureInfo.InvariantCulture, "{0} contains an input column named {1} that can't be matched to an earlier column in the data flow.", frameworkItem.ItemLabel, identifierExpression);
                var solution = "Please verify that the column names specified correctly match a column introduced earlier in the data flow.";

                this._runnableContext.ValidationReporter.Report(frameworkItem, null, Severity.Warning, ValidationCode.MissingItemMetadata, description, solution);

                return "-1";
            }
        }

        public Input GetInputFromLineageId(string lineageId)
        {
            // Returns null for a null lineageId; an id that was never registered throws
            // KeyNotFoundException from the indexer.
            if (lineageId != null && this._inputByLineageIdCache != null)
            {
                return this._inputByLineageIdCache[lineageId];
            }

            return null;
        }
    }
}
