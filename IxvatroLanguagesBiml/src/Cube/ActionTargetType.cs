/*
 * Kinds of object an action can target; Cube is first, with value 0.
 */
using System;

namespace Ixvatro.Languages.Biml.Cube
{
    public enum ActionTargetType
    {
        Cube,
        Attribute,
        CubeDimension,
        Hierarchy,
        Level,
        Member,
        Set
    }
}
