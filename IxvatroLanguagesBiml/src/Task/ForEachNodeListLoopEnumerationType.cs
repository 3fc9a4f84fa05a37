/*
 * Ways a node-list loop can enumerate its XML, with Navigator first at zero.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum ForEachNodeListLoopEnumerationType
    {
        Navigator,
        Node,
        NodeText,
        ElementCollection
    }
}
