using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Options as distinct bits, so they combine by OR: IgnoreChildOrder | IgnoreWhitespace is 1 |
    /// 8 = 9.
    /// </summary>
    public enum XmlTaskDiffOptions
    {
        None = 0,
        IgnoreChildOrder = 1,
        IgnoreComments = 2,
        IgnorePI = 4,
        IgnoreWhitespace = 8,
        IgnoreNamespaces = 16,
        IgnorePrefixes = 32,
        IgnoreXmlDecl = 64,
        IgnoreDtd = 128
    }
}
