namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

/// <summary>
/// Maps one value of a For Each enumerator to a variable, held in DTS properties.
/// </summary>
public interface IForEachVariableMapping : IPropertyProvider
{
}
