using System.Collections.ObjectModel;
using Ixvatro.Flow.FlowFramework.Engine.IR;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    /// <summary>
    /// One Execute overload takes several predecessor results and one takes a single result.
    /// InputIRType names the IR type the phase expects, so predecessors must produce that type.
    /// </summary>
    public interface IPhase
    {
        RunnableContext RunnableContext { get; }
        
        /// <summary>
        /// Name of this phase (often its namespace-qualified type name).
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// Name of the workflow this phase belongs to.
        /// </summary>
        string WorkflowUniqueName { get; }

        /// <summary>
        /// The type that this particular phase expects to receive and output.
        /// </summary>
        System.Type InputIRType { get; }

        /// <summary>
        /// Executes this particular phase.
        /// </summary>
        /// <param name="predecessorIRs">IR results of this phase's predecessors.</param>
        IIR Execute(Collection<IIR> predecessorIRs);

        /// <summary>
        /// Executes this particular phase.
        /// </summary>
        /// <param name="predecessorIR">IR results of this phase's predecessors.</param>
        IIR Execute(IIR predecessorIR);
    }
}
