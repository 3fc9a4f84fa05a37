using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    /// <summary>
    /// A runnable phase workflow: its phases joined by the IR flow vectors of the workflow model.
    /// A phase no vector leads to takes the workflow's input; every other phase takes the results
    /// of the phases whose vectors lead to it.
    /// </summary>
    public class PhaseWorkflow
    {
        private readonly RunnableContext _runnableContext;
        private readonly List<Phase> _phases = new List<Phase>();
        private readonly Dictionary<Phase, IPhase> _runnablePhases = new Dictionary<Phase, IPhase>();
        private readonly Dictionary<Phase, List<Phase>> _predecessors = new Dictionary<Phase, List<Phase>>();

        public PhaseWorkflow(CoreModel.Workflow.PhaseWorkflow workflowModel, PhasePluginLoader phasePluginLoader, RunnableContext runnableContext)
        {
            _runnableContext = runnableContext;
            Name = workflowModel.Name;

            var uniquePhaseNames = new HashSet<string>();
            foreach (Phase phase in workflowModel.Phases)
            {
                string workflowUniqueName = phase.WorkflowUniqueName ?? phase.Name;
                if (!uniquePhaseNames.Add(workflowUniqueName))
                {
                    Report(Resources.ErrorAttemptedWorkflowDuplicateUniquePhaseName, workflowUniqueName);
                    continue;
                }

                var phaseParameters = new Dictionary<string, object>
                {
                    { "workflowUniqueName", workflowUniqueName },
                    { "runnableContext", runnableContext }
                };
                AddPhaseParameters(phase, phaseParameters);

                // A phase that cannot be created is reported by the loader and left out.
                IPhase runnablePhase = phasePluginLoader.RetrievePhase(phase.Name, phaseParameters);
                if (runnablePhase != null)
                {
                    _phases.Add(phase);
                    _runnablePhases.Add(phase, runnablePhase);
                    _predecessors.Add(phase, new List<Phase>());
                }
            }

            var vectors = new HashSet<string>();
            foreach (IRFlowVector vector in workflowModel.IRFlowVectors)
            {
                if (vector.SourcePhase == null || vector.TargetPhase == null
                    || !_runnablePhases.ContainsKey(vector.SourcePhase) || !_runnablePhases.ContainsKey(vector.TargetPhase))
                {
                    continue;
                }

                string vectorName = (vector.SourcePhase.WorkflowUniqueName ?? vector.SourcePhase.Name) + " -> " + (vector.TargetPhase.WorkflowUniqueName ?? vector.TargetPhase.Name);
                if (vector.SourcePhase == vector.TargetPhase)
                {
                    Report(Resources.ErrorAttemptedWorkflowSelfLoop, vector.TargetPhase.Name, vector.SourcePhase.Name);
                }
                else if (!vectors.Add(vectorName))
                {
                    Report(Resources.ErrorAttemptedWorkflowDuplicateIRFlowVector, vectorName);
                }
                else
                {
                    _predecessors[vector.TargetPhase].Add(vector.SourcePhase);
                }
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// The runnable phases in the order they execute.
        /// </summary>
        public IEnumerable<IPhase> Phases
        {
            get { return SortPhases().Select(phase => _runnablePhases[phase]); }
        }

        /// <summary>
        /// Runs the phases in order and returns the results of the last phases, those no vector
        /// leads away from. Nothing runs when the vectors form a cycle.
        /// </summary>
        public Collection<IIR> ExecutePhaseWorkflowGraph(IIR inputIR)
        {
            var results = new Dictionary<Phase, IIR>();
            List<Phase> order = SortPhases();
            if (order == null)
            {
                return new Collection<IIR>();
            }

            foreach (Phase phase in order)
            {
                // Errors end the workflow: a later phase would emit output from an invalid tree.
                if (_runnableContext.ValidationReporter.HasErrors)
                {
                    break;
                }

                IPhase runnablePhase = _runnablePhases[phase];
                List<Phase> predecessors = _predecessors[phase];
                var predecessorIRs = new Collection<IIR>(predecessors.Where(results.ContainsKey).Select(predecessor => results[predecessor]).ToList());
                if (predecessors.Count == 0)
                {
                    results[phase] = runnablePhase.Execute(inputIR);
                }
                else if (predecessorIRs.Count == 1)
                {
                    results[phase] = runnablePhase.Execute(predecessorIRs[0]);
                }
                else if (predecessorIRs.Count > 1)
                {
                    results[phase] = runnablePhase.Execute(predecessorIRs);
                }
                else
                {
                    Report(Resources.ErrorPhaseInputIRListEmpty, runnablePhase.WorkflowUniqueName, runnablePhase.Name);
                }
            }

            var sinks = order.Where(phase => results.ContainsKey(phase) && !_phases.Any(other => _predecessors[other].Contains(phase)));
            return new Collection<IIR>(sinks.Select(phase => results[phase]).ToList());
        }

        /// <summary>
        /// Orders the phases so each comes after its predecessors, keeping the declared order
        /// otherwise. Reports the phases of a cycle and returns null when there is one.
        /// </summary>
        private List<Phase> SortPhases()
        {
            var order = new List<Phase>();
            var remaining = new List<Phase>(_phases);
            while (remaining.Count > 0)
            {
                Phase next = remaining.FirstOrDefault(phase => _predecessors[phase].All(order.Contains));
                if (next == null)
                {
                    Report(Resources.ErrorWorkflowCycleDetected, string.Join("\n", remaining.Select(phase => phase.Name)));
                    return null;
                }

                order.Add(next);
                remaining.Remove(next);
            }

            return order;
        }

        /// <summary>
        /// Adds the phase's parameters, each converted from its text to the type it names (string
        /// when it names none), so they match the phase constructor's parameters.
        /// </summary>
        private void AddPhaseParameters(Phase phase, Dictionary<string, object> phaseParameters)
        {
            foreach (PhaseParameter parameter in phase.Parameters)
            {
                if (phaseParameters.ContainsKey(parameter.Name))
                {
                    Report(Resources.ErrorDuplicatePhaseParameterSpecified, phase.Name, parameter.Name);
                    continue;
                }

                Type parameterType = string.IsNullOrEmpty(parameter.TypeName) ? typeof(string) : Type.GetType(parameter.TypeName);
                TypeConverter converter = parameterType == null ? null : TypeDescriptor.GetConverter(parameterType);
                if (converter == null || !converter.CanConvertFrom(typeof(string)))
                {
                    Report(Resources.ErrorRequiredTypeConverterDoesNotExist, parameter.Name, parameter.TypeName, phase.Name);
                    continue;
                }

                try
                {
                    phaseParameters.Add(parameter.Name, converter.ConvertFromInvariantString(parameter.Value));
                }
                catch (Exception)
                {
                    Report(parameterType == typeof(bool) ? Resources.ErrorInvalidPhaseParameterType : "Invalid phase parameter specified. The phase {0} has an invalid {2} value of {1}, which must be parseable into a {2}.", phase.Name, parameter.Value, parameterType);
                }
            }
        }

        private void Report(string format, params object[] parameters)
        {
            _runnableContext.ValidationReporter.Report(Severity.Error, string.Format(CultureInfo.CurrentCulture, format, parameters));
        }
    }
}
