/*
 * Contract for a precedence constraint, tagged MappedType with PrecedenceConstraint: From and To
 * strings plus a collection of executable references.
 */
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

[MappedType(typeof(PrecedenceConstraint))]
public interface IPrecedenceConstraint : IPropertyProvider
{
    VulcanCollection<ExecutableReference> ExecutableReferences { get; }
    string From { get; set; }
    string To { get; set; }
}
