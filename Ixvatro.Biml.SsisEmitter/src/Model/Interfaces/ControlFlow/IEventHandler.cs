namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

/// <summary>
/// An event handler is a container that runs when its parent raises the named event.
/// </summary>
public interface IEventHandler : IContainer
{
}
