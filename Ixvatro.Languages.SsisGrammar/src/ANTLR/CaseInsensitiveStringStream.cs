using System.Globalization;
using Antlr.Runtime;

namespace Ixvatro.Languages.ANTLR
{
    /// <summary>
    /// A string stream whose lookahead sees upper-case characters, so a lexer can match keywords
    /// in any case, while token text still comes from the original string.
    /// </summary>
    public class CaseInsensitiveStringStream : ANTLRStringStream
    {
        public CaseInsensitiveStringStream(string input)
            : base(input)
        {
        }

        public override int LA(int i)
        {
            int c = base.LA(i);
            return c <= 0 ? c : char.ToUpper((char)c, CultureInfo.InvariantCulture);
        }
    }
}
