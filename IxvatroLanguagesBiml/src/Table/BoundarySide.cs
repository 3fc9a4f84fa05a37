/*
 * Names the two sides a boundary can take: Left and Right.
 */
using System;

namespace Ixvatro.Languages.Biml.Table
{
    public enum BoundarySide
    {
        Left,
        Right
    }
}
