/*
 * Turns a constant into an evaluator whose result is fixed at construction. A string constant is
 * first unescaped by ParseString; any other value is wrapped as it is. Evaluate ignores its
 * context and hands back that stored result. ParseString runs the input through one regex whose
 * matches are either a whole escape sequence or a single character, and it appends one decoded
 * character for each match.
 */
using System;


namespace Ixvatro.Languages.SsisGrammar
{
    
    internal class LiteralEvaluator : IEvaluator
    {
        #region Methods

        public LiteralEvaluator(object value)
        {
            if (value is string)
            {
                String s = (String)value;
                try
                {
                    // Any exception thrown while unescaping is replaced by an EvaluateException
                    // that quotes the raw literal.
                    value = ParseString(s);
                }
                catch
                {
                    throw new System.Data.EvaluateException(
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                            "Could not evaluate string literal: \"{0}\" " +
                            "Check SSIS Expression Documentation for information on valid string literals.", s));
                }                            
            }

            Value = new EvaluationResult(value);
        }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            // The context is unused, so every call returns the same EvaluationResult instance
            // built in the constructor.
            return Value;
        }

        public EvaluationResult Value { get; private set; }

        public static string ParseString(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Alternatives are tried in order, so a backslash followed by a recognised escape is
            // consumed as one match. A backslash followed by anything else falls through to the
            // final dot and is kept literally.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(
                @"\\[abfnrtv?""'\\]|\\[0-3]?[0-7]{1,2}|\\u[0-9a-fA-F]{4}|.");
            foreach (System.Text.RegularExpressions.Match m in re.Matches(s, 0))
            {
                // Escape matches are at least two characters long, so a length of one means a
                // plain character or an unrecognised backslash.
                if (m.Length == 1)
                {
                    sb.Append(m.Value);
                }
                else if (m.Value[1] >= '0' && m.Value[1] <= '7')
                {
                    // Octal escape: the digits after the backslash are read in base 8, so \101
                    // gives 1*64+0*8+1 = 65, which is 'A'. The regex caps the value at \377, which
                    // is 255.
                    int val = 0;
                    for (int i = 1; i < m.Length; i++)
                    {
                        val *= 8;
                        val += m.Value[i] - '0';
                    }
                    sb.Append((char)val);
                }
                else if (m.Value[1] == 'u')
                {
                    int val = 0;
                    for (int i = 2; i < m.Length; i++)
                    {
                        val *= 16;
                        if (m.Value[i] >= '0' && m.Value[i] <= '9')
                        {
                            val += m.Value[i] - '0';
                        }
                        else if (m.Value[i] >= 'A' && m.Value[i] <= 'F')
                        {
                            val += m.Value[i] - 'A' + 10;
                        }
                        else if (m.Value[i] >= 'a' && m.Value[i] <= 'f')
                        {
                            val += m.Value[i] - 'a' + 10;
                        }
                    }
                    sb.Append((char)val);
                }
                else
                {
                    switch (m.Value[1])
                    {
                        case 'a':
                            sb.Append('\a');
                            break;
                        case 'b':
                            sb.Append('\b');
                            break;
                        case 'f':
                            sb.Append('\f');
                            break;
                        case 'n':
                            sb.Append('\n');
                            break;
                        case 'r':
                            sb.Append('\r');
                            break;
                        case 't':
                            sb.Append('\t');
                            break;
                        case 'v':
                            sb.Append('\v');
                            break;
                        // Covers \?, \", \' and \\, each of which stands for the character after
                        // the backslash.
                        default:
                            sb.Append(m.Value[1]);
                            break;
                    }
                }
            }
            return sb.ToString();
        }

        #endregion Methods
    }
}
