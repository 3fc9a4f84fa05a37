/*
 * Base contract for emitted nodes: a name, a reference id, and a property collection with lookup
 * by name. It also holds a string-to-string map of default values.
 */
using System.Collections.Generic;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

public interface IPropertyProvider : IAstNode
{
    string Name { get; }
    string RefId { get; }
    Dictionary<string, string> DefaultValues { get; }
    DtsProperty GetPropertyByName(string name);
    VulcanCollection<DtsProperty> Properties { get; }
}
