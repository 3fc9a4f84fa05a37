/*
 * Lists how a child relates to its parent. Unknown is value 0 and so is the default.
 */
using System;
namespace Ixvatro.Flow.FlowFramework.Markup
{
    public enum ChildType
    {
        Unknown,
        Attribute,
        ChildDefinition,
        ListChildDefinition,
        Self
    }
}
