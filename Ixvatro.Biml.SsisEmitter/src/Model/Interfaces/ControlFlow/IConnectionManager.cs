/*
 * Contract for a connection manager node, tagged MappedType with ConnectionManager. It adds a
 * project-connection flag, a DTS namespace string and property expressions to the control-flow
 * base.
 */
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

[MappedType(typeof(ConnectionManager))]
public interface IConnectionManager : IControlFlowBase
{
    bool IsProjectConnection { get; set; }
    string DtsNamespace { get; set; }
    VulcanCollection<PropertyExpression> Expressions { get; }
}
