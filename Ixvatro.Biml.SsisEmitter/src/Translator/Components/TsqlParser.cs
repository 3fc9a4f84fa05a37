/*
 * GetColumnNames returns a new empty list for every expression without reading the argument.
 */
using System.Collections.Generic;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components
{
    internal static class TsqlParser
    {
        public static IEnumerable<string> GetColumnNames(string expression)
        {
            return new List<string>();
        }
    }
}
