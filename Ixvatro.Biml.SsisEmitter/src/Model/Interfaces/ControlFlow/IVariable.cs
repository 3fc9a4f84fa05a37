/*
 * Contract for a variable node, tagged MappedType with Variable, that holds a settable
 * VariableValue.
 */
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

[MappedType(typeof(Variable))]
public interface IVariable : IPropertyProvider
{
    VariableValue VariableValue { get; set; }
}
