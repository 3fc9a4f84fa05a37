/*
 * Splits delimited text, ignoring delimiters inside qualifier-enclosed sections, then strips the
 * qualifiers from each piece.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Common
{
    public static class StringHelper
    {
        public static string[] SplitAndRemoveQualifiers(string text, string delimiter, string qualifier)
        {
            // The lookahead matches a delimiter only when an even number of qualifiers follows it,
            // that is, outside a qualified section; a,"b,c",d gives a, b,c and d.
            Regex regexObj = new Regex(string.Format(CultureInfo.InvariantCulture,
                "{0}(?=(?:[^{1}]*{1}[^{1}]*{1})*(?![^{1}]*{1}))",
                Regex.Escape(delimiter),
                Regex.Escape(qualifier)),
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            string[] split = regexObj.Split(text);
            List<string> temp = new List<string>();

            for (int i = 0; i < split.Length; i++)
            {
                string s = split[i];
                s = s.Replace(qualifier, string.Empty);

                // Blank pieces are dropped, so the result can have fewer entries than the text had
                // fields.
                if (!(s.IsNullOrWhiteSpace()))
                {
                    temp.Add(s);
                }
            }

            return temp.ToArray();
        }
    }
}
