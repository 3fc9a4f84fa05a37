using System;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// Locale ids with a meaning of their own; Net is the neutral locale id (0), which takes the
    /// locale of the .NET language instead.
    /// </summary>
    public static class LocaleConstant
    {
        public const int Net = 0;
    }
}
