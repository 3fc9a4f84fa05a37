/*
 * Builds text with four-space indentation and formats with the invariant culture, so numbers and
 * dates come out the same on every machine. The indented Append and AppendLine overloads prefix
 * GetIndent's spaces and then pass on to the plain overloads, which format only when arguments are
 * given. The two-argument GetIndent works out how much indent to add on top of existing whitespace
 * to reach a wanted level.
 */
using System;
using System.Text;
using System.Globalization;

namespace Ixvatro.Utility.Common
{
    public class CulturedStringBuilder
    {
        private readonly StringBuilder _builder;

        public int Length => _builder.Length;

        public CulturedStringBuilder(string text)
        {
            _builder = new StringBuilder(text);
        }

        public CulturedStringBuilder()
        {
            _builder = new StringBuilder();
        }

        public void AppendLine()
        {
            _builder.AppendLine();
        }

        public static string GetIndent(int indentCount)
        {
            var builder = new StringBuilder();

            for (var i = 0; i < indentCount; i++)
            {
                builder.Append("    ");
            }

            return builder.ToString();
        }

        public static string GetIndent(int indentCount, string existingWhitespace)
        {
            // Calculating the approximate indent indicated by existing whitespace
            var index = 0;
            var foundText = false;
            var foundLineBreak = false;

            // Scans backward from the end of the whitespace: a space counts 1, a tab counts 4, a
            // line break ends the scan, and any other character marks text on the current line.
            for (var characterIndex = existingWhitespace.Length -1; characterIndex >= 0; characterIndex--)
            {
                if (existingWhitespace[characterIndex] == ' ')
                {
                    index++;
                }
                else if (existingWhitespace[characterIndex] == '\t')
                {
                    index = index + 4;
                }
                else if (existingWhitespace[characterIndex] == '\n')
                {
                    foundLineBreak = true;
                    break;
                }
                else
                {
                    index = 0;
                    foundText = true;
                    break;
                }
            }

            // For example, a line break then four spaces with indentCount 3 gives index 4 and
            // newIndent 2, so eight more spaces reach twelve. A negative result yields an empty
            // string because GetIndent's loop never runs.
            var newIndent = indentCount - (index / 4);

            // If there is text or no line break before the end, a new line is started with the
            // full indent, so "x  " with 3 gives a newline plus twelve spaces.
            if (foundText || !foundLineBreak)
            {
                return Environment.NewLine + GetIndent(indentCount);
            }

            return GetIndent(newIndent);
        }

        public void AppendLine(int indentCount, string text, params object[] args)
        {
            _builder.Append(GetIndent(indentCount));
            AppendLine(text, args);
        }

        public void AppendLine(string text, params object[] args)
        {
            // Without arguments the text is appended verbatim, so braces in it are not read as
            // format items.
            if (args.Length > 0)
            {
                _builder.AppendLine(string.Format(CultureInfo.InvariantCulture, text, args));
            }
            else
            {
                _builder.AppendLine(text);
            }
        }

        public void Append(int indentCount, string text, params object[] args)
        {
            _builder.Append(GetIndent(indentCount));
            Append(text, args);
        }

        public void Append(string text, params object[] args)
        {
            if (args.Length > 0)
            {
                _builder.AppendFormat(CultureInfo.InvariantCulture, text, args);
            }
            else
            {
                _builder.Append(text);
            }
        }

        public override string ToString()
        {
            return _builder.ToString();
        }
    }
}
