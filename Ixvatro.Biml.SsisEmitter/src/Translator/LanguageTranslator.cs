using System;
using System.Globalization;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// Turns a Biml locale into the locale id (LCID) SSIS stores; -1 stands for none (the parent's
    /// locale). Biml carries locales as LCID numbers, as enumerations whose values are LCIDs, or as
    /// text (an LCID or a culture name such as en-US).
    /// </summary>
    internal static class LanguageTranslator
    {
        public static int ToEmitterModel(int localeId)
        {
            return localeId;
        }

        public static int ToEmitterModel(Enum locale)
        {
            return Convert.ToInt32(locale, CultureInfo.InvariantCulture);
        }

        public static int ToEmitterModel(string locale)
        {
            if (string.IsNullOrWhiteSpace(locale))
            {
                return -1;
            }

            if (int.TryParse(locale, NumberStyles.Integer, CultureInfo.InvariantCulture, out int localeId))
            {
                return localeId;
            }

            return CultureInfo.GetCultureInfo(locale.Trim()).LCID;
        }
    }
}
