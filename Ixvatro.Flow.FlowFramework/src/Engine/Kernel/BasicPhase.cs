/*
 * Provides a base for pipeline phases that turn predecessor IRs into one new IR, plus a context
 * object that carries a validation reporter between phases. The collection overload of Execute
 * merges several predecessor IRs into one and passes it to the single-IR Execute that each
 * subclass implements. EvaluateCondition gates the phase on a boolean compiler setting of the
 * predecessor IR. The protected IsPhaseDisabled lets subclasses check whether the
 * DisabledCompilerPhases setting lists this phase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    public abstract class BasicPhase : IPhase
    {
        /// <summary>
        /// Name of a compiler setting to test, where a leading "!" negates the test; null or
        /// whitespace means the condition always passes.
        /// </summary>
        private readonly string _condition;

        /// <summary>
        /// The name of the Phase
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Type of the active IR in the pipeline
        /// </summary>
        public abstract Type InputIRType { get; }

        #region Constructor implementations
        protected BasicPhase(string workflowUniqueName, RunnableContext runnableContext, string condition)
        {
            this._condition = condition;
            this.WorkflowUniqueName = workflowUniqueName;
            this.RunnableContext = runnableContext;
        }
        #endregion

        /// <summary>
        /// Runnable context, wrapping across string, bimlfile and possibly other formats
        /// </summary>
        public RunnableContext RunnableContext { get; protected set; }

        /// <summary>
        /// Phase unique name
        /// </summary>
        public string WorkflowUniqueName { get; protected set; }

        public virtual IIR Execute(Collection<IIR> predecessorIRs)
        {
            // The merge receives the shared context and this phase's Name, and its single result
            // goes to the abstract overload.
            return this.Execute(IRUtility.MergeIRList(this.RunnableContext, this.Name, predecessorIRs));
        }

        public abstract IIR Execute(IIR predecessorIR);

        public bool EvaluateCondition(IIR predecessorIR)
        {
            // A null predecessor also passes, since there are no settings to read.
            if (predecessorIR != null && !string.IsNullOrWhiteSpace(this._condition))
            {
                string condition = this._condition;
                bool isNegative = false;

                // For example, "!Optimize" sets isNegative and looks up the key "Optimize".
                if (this._condition.StartsWith("!"))
                {
                    isNegative = true;
                    condition = this._condition.Substring(1);
                }

                object value;

                // A missing key, a non-bool value or false all yield false, so "!Optimize" is true
                // in each of those cases.
                bool result = predecessorIR.CompilerSettings.TryGetValue(condition, out value) && value is bool && (bool)value;

                if (isNegative)
                {
                    result = !result;
                }

                return result;
            }

            return true;
        }

        protected bool IsPhaseDisabled(IDictionary<string, object> compilerSettings)
        {
            object value;

            if (compilerSettings.TryGetValue("DisabledCompilerPhases", out value))
            {
                var phases = value as string;

                if (!string.IsNullOrWhiteSpace(phases))
                {
                    // Matching uses WorkflowUniqueName, not Name, and ignores case, so
                    // "Lower;Emit" disables a phase named "emit"; parts are not trimmed, so in
                    // "Lower, Emit" the part " Emit" never matches.
                    string[] phaseNames = phases.Split(new [] {',', ';'});

                    if (phaseNames != null && phaseNames.Any(
                        i => string.Equals(i, this.WorkflowUniqueName, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
            }

            // An absent key, a non-string value or an empty list leaves the phase enabled.
            return false;
        }
    }

    /// <summary>
    /// Wraps contextual RunnableContext across phases
    /// </summary>
    public class RunnableContext
    {
        public ValidationReporter ValidationReporter { get; private set; }

        public RunnableContext(ValidationReporter validationReporter)
        {
            this.ValidationReporter = validationReporter;
        }
    }
}
