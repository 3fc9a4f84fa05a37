using System;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.Validator
{
    /// <summary>
    /// The compiler's validation step after parsing and binding (which report syntax errors and
    /// unresolved references): reports whatever the node validators find in the tree. It always
    /// returns the input IR unchanged.
    /// </summary>
    [PhaseFriendlyName("BimlValidatorPhase")]
    public class BimlValidatorPhase : BasicPhase
    {
        public BimlValidatorPhase(string workflowUniqueName, RunnableContext runnableContext)
            : this(workflowUniqueName, runnableContext, null) { }

        public BimlValidatorPhase(string workflowUniqueName, RunnableContext runnableContext, string condition)
            : base(workflowUniqueName, runnableContext, condition) { }

        public override string Name => "BimlValidatorPhase";

        public override Type InputIRType => typeof(AstIR);

        public override IIR Execute(IIR predecessorIR)
        {
            // A false condition or a disabled phase passes the IR through without validating.
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
                return predecessorIR;

            AstIR ir = predecessorIR as AstIR;
            if (ir != null)
            {
                var rootNode = ir.RootItem as AstRootNode;
                if (rootNode != null)
                {
                    BimlValidator.Validate(RunnableContext.ValidationReporter, rootNode);
                }
            }

            return predecessorIR;
        }
    }
}
