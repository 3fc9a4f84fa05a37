/*
 * Contract for an executable that holds executables, precedence constraints and for-each variable
 * mappings, and has a settable ForEachEnumerator. It also has lookups that turn a name into an
 * executable id or reference id.
 */
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

[MappedType(typeof(Container))]
public interface IContainer : IExecutable
{
    string GetExecutableId(string name);
    string GetExecutableRefId(string name);
    VulcanCollection<Executable> Executables { get; }
    VulcanCollection<PrecedenceConstraint> PrecedenceConstraints { get; }
    VulcanCollection<ForEachVariableMapping> ForEachVariableMappings { get; }
    Executable ForEachEnumerator { get; set; }
}
