/*
 * Three usage values for an SSAS attribute; Regular is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Cube
{
    public enum SsasAttributeUsage
    {
        Regular,
        Key,
        Parent
    }
}
