namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

/// <summary>
/// A log provider of a package; it carries its settings in object data like any control flow item.
/// </summary>
public interface ILogProvider : IControlFlowBase
{
}
