/*
 * A property provider that also carries raw object data as UnencodedXml.
 */
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

public interface IControlFlowBase : IPropertyProvider
{
    UnencodedXml ObjectData { get; set; }
}
