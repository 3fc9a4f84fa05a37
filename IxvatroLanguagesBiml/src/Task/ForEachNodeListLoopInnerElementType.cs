/*
 * Inner element kinds for a node-list loop: the three outer kinds without ElementCollection.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum ForEachNodeListLoopInnerElementType
    {
        Navigator,
        Node,
        NodeText
    }
}
