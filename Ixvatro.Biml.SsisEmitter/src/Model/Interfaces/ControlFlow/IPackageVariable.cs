namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

/// <summary>
/// A designer-only package variable, held entirely in DTS properties.
/// </summary>
public interface IPackageVariable : IPropertyProvider
{
}
