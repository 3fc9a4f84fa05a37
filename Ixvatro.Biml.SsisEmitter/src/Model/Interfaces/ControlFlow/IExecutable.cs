/*
 * Contract for an executable, tagged MappedType with Executable. It carries a DTSX id, type and
 * namespace strings, logging options, variables, event handlers, raw object data and property
 * expressions, plus a lookup that returns a variable value by qualified name within a given
 * Context.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

[MappedType(typeof(Executable))]
public interface IExecutable : IPropertyProvider
{
    string DtsxId { get; }
    VariableValue GetVariableValue(Context context, string qualifiedName);

    string DtsNamespace { get; set; }
    string ExecutableType { get; set; }
    LoggingOptions LoggingOptions { get; set; }
    VulcanCollection<Variable> Variables { get; }
    VulcanCollection<IEventHandler> EventHandlers { get; }
    UnencodedXml ObjectData { get; set; }
    VulcanCollection<PropertyExpression> Expressions { get; }
}
