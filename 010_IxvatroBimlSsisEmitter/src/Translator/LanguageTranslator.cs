using System;
using System.Globalization;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// Turns a Biml locale into the locale id (LCID) SSIS stores. The Biml locale enumerations carry
    /// the LCID as their value, with -1 for none (the parent's locale).
    /// </summary>
    internal static class LanguageTranslator
    {
        public static int ToEmitterModel(Enum locale)
        {
            return Convert.ToInt32(locale, CultureInfo.InvariantCulture);
        }
    }
}
