using System;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// Teradata buffer modes; Buffered is the only member.
    /// </summary>
    public enum TeradataBufferMode
    {
        Buffered
    }
}
