/*
 * Three members numbered 0 to 2; Auto is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum XmlTaskDiffAlgorithm
    {
        Auto,
        Fast,
        Precise
    }
}
