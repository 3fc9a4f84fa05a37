using System;

namespace Ixvatro.Languages.Biml.Cube
{
    public enum ActionTargetType
    {
        Attribute,
        CubeDimension,
        Hierarchy,
        Level,
        Member,
        Set
    }
}
