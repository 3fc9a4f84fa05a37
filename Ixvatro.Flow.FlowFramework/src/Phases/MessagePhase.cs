/*
 * Defines a pipeline phase that sends a fixed text, given at construction, to the run's validation
 * reporter at Message severity and then passes the incoming XML IR on unchanged. When its
 * condition is false or the phase is disabled in the compiler settings, nothing is reported.
 */
using System;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Flow.FlowFramework.Phases
{
    [PhaseFriendlyName("MessagePhase")]
    public class MessagePhase : BasicPhase
    {
        private readonly string _message;

        public MessagePhase(string workflowUniqueName, RunnableContext runnableContext, string message, string condition)
            : base(workflowUniqueName, runnableContext, condition)
        {
            _message = message;
        }

        public MessagePhase(string workflowUniqueName, RunnableContext runnableContext, string message)
            : this(workflowUniqueName, runnableContext, message, null)
        { }

        public override Type InputIRType => typeof(XmlIR);
        public override string Name => "MessagePhase";

        public override IIR Execute(IIR predecessorIR)
        {
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
            {
                return predecessorIR;
            }

            // Reached only after both checks pass; the IR object is not touched, so the message is
            // the phase's only effect.
            RunnableContext.ValidationReporter.Report(Severity.Message, _message);

            return predecessorIR;
        }
    }
}
