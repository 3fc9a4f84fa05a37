using System;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// Languages whose values are the locale ids (LCIDs) they map to; CSharp stands for the
    /// locale .NET code is written in (en-US).
    /// </summary>
    public enum Language
    {
        CSharp = 1033
    }
}
