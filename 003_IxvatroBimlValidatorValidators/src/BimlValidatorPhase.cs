using System;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.Validator
{
    /// <summary>
    /// The compiler's validation step: reports the references the binder could not resolve and
    /// whatever the node validators find in the tree. It always returns the input IR unchanged.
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
                if (ir.UnboundReferences != null)
                {
                    UnboundReferencesValidator.Validate(RunnableContext.ValidationReporter, ir.UnboundReferences);
                }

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
