/*
 * Two SSAS dimension kinds, Regular and Time; Regular is zero.
 */
using System;

namespace Ixvatro.Languages.Biml.Cube
{
    public enum SsasDimensionType
    {
        Regular,
        Time
    }
}
