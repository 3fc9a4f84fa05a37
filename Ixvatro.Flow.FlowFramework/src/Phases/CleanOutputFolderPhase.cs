/*
 * Defines a pipeline phase that takes XML-based IR and passes it on; it checks its condition and
 * the disabled flag in the compiler settings, and whichever way that check goes, Execute returns
 * the IR it received.
 */
using System;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;

namespace Ixvatro.Flow.FlowFramework.Phases
{
    [PhaseFriendlyName("CleanOutputFolderPhase")]
    public class CleanOutputFolderPhase : BasicPhase
    {
        public CleanOutputFolderPhase(string workflowUniqueName, RunnableContext runnableContext, string condition)
            : base(workflowUniqueName, runnableContext, condition) { }

        public CleanOutputFolderPhase(string workflowUniqueName, RunnableContext runnableContext)
            : this(workflowUniqueName, runnableContext, null) { }

        public override Type InputIRType => typeof(XmlIR);
        public override string Name => "CleanOutputFolderPhase";

        /// <summary>
        /// Both the skip branch and the fall-through return the same object, so later phases see
        /// the input IR as it came in.
        /// </summary>
        public override IIR Execute(IIR predecessorIR)
        {
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
            {
                return predecessorIR;
            }
            return predecessorIR;
        }
    }
}
