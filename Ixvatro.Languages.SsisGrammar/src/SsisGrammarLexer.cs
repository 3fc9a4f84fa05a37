/*
 * Turns SSIS expression text into tokens one at a time. NextToken records where each token starts,
 * mTokens picks a rule by the next character and sets state.type, and Emit builds the token from
 * the consumed span. The variableState field carries across calls, so that the names after '@' and
 * inside '@[...]' are read by variable rules rather than ordinary ones; Reset clears it. Letter
 * checks such as 'X', 'E', 'U' and the hex digits compare only upper case and rely on the stream
 * upper-casing its lookahead. The parser shares these token numbers and the tokenNames table.
 */
using System.Collections.Generic;
using System.Globalization;
using Antlr.Runtime;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Lexer for the SSIS expression language, written by hand against the ANTLR 3 runtime.
    /// </summary>
    /// <remarks>
    /// Reads through a case-insensitive stream, so keywords match in any case while token text
    /// keeps the original. Whitespace goes to the hidden channel (it is never skipped), so the
    /// token stream can rebuild the exact text. Errors are counted in NumberOfSyntaxErrors and
    /// their messages collected in Errors; a bad character is reported and passed over.
    /// </remarks>
    public class SsisGrammarLexer : Lexer
    {
        #region Token types

        public const int EOF = -1;
        /// <summary>
        /// Token types 0 to 3 belong to the runtime (invalid, end of rule, down, up), so real types
        /// start at 4; EOF is the runtime's end-of-input value of -1.
        /// </summary>
        public const int WS = 4;
        public const int INTEGER = 5;
        public const int REAL_NUMBER = 6;
        public const int STRING_LITERAL = 7;
        public const int BOOLEAN_LITERAL = 8;
        public const int HEX_LITERAL = 9;
        public const int IDENTIFIER = 10;
        public const int USER = 11;
        public const int MASTER = 12;
        /// <summary>
        /// '+' gets the type MASTER, and tokenNames shows it at index 12 as '+'.
        /// </summary>
        public const int HYPHEN = 13;
        public const int ASTERISK = 14;
        public const int SOLIDUS = 15;
        public const int PERCENT = 16;
        public const int OR = 17;
        public const int AND = 18;
        public const int NOT = 19;
        public const int EQUALS = 20;
        public const int NE = 21;
        public const int GT = 22;
        public const int LT = 23;
        public const int GE = 24;
        public const int LE = 25;
        public const int QUESTION = 26;
        public const int COLON = 27;
        public const int COLONCOLON = 28;
        public const int LPAREN = 29;
        public const int RPAREN = 30;
        public const int LBRACKET = 31;
        public const int RBRACKET = 32;
        public const int COMMA = 33;
        public const int DOT = 34;
        public const int AT = 35;
        public const int AMPERSAND = 36;
        public const int PIPE = 37;
        public const int CIRCUMFLEX = 38;
        public const int TILDE = 39;
        // Imaginary tokens: tree roots the parser makes up.
        public const int UMINUS = 40;
        public const int CAST = 41;
        public const int CAST_TYPE = 42;
        public const int FUNCTION = 43;
        public const int ARGUMENTS = 44;
        public const int SSIS_VARIABLE = 45;
        public const int SSIS_IDENTIFIER = 46;

        /// <summary>
        /// The array is indexed by token type, so each constant's entry sits at that constant's
        /// value. The parser reads it both for error messages and for the text of the tree nodes it
        /// makes up, so reordering it changes node text.
        /// </summary>
        internal static readonly string[] tokenNames = new[]
        {
            "<invalid>", "<EOR>", "<DOWN>", "<UP>", "WS", "INTEGER", "REAL_NUMBER", "STRING_LITERAL",
            "BOOLEAN_LITERAL", "HEX_LITERAL", "IDENTIFIER", "USER", "'+'", "'-'", "'*'", "'/'", "'%'",
            "'||'", "'&&'", "'!'", "'=='", "'!='", "'>'", "'<'", "'>='", "'<='", "'?'", "':'", "'::'",
            "'('", "')'", "'['", "']'", "','", "'.'", "'@'", "'&'", "'|'", "'^'", "'~'", "UMINUS",
            "CAST", "CAST_TYPE", "FUNCTION", "ARGUMENTS", "SSIS_VARIABLE", "SSIS_IDENTIFIER"
        };

        #endregion Token types

        // 0: ordinary text; 1: after '@' (a variable name follows); 2: inside '@[ ... ]'.
        private int variableState;

        /// <summary>
        /// Both constructors create Errors, because ReportError adds to it without a null check.
        /// </summary>
        public SsisGrammarLexer()
        {
            Errors = new List<string>();
        }

        public SsisGrammarLexer(ICharStream input)
            : base(input)
        {
            Errors = new List<string>();
        }

        /// <summary>
        /// One message per lexer error, each starting with its line and column.
        /// </summary>
        public IList<string> Errors { get; private set; }

        /// <summary>
        /// GetErrorMessage uses these names to print token types in messages.
        /// </summary>
        public override string[] TokenNames
        {
            get { return tokenNames; }
        }

        public override string GrammarFileName
        {
            get { return "SsisGrammar.g"; }
        }

        public override void Reset()
        {
            base.Reset();
            // variableState lives outside the runtime's shared state, so Reset must clear it
            // itself; otherwise a lexer reset inside '@[...]' would read the next text as a
            // variable name.
            variableState = 0;
        }

        public override void ReportError(RecognitionException e)
        {
            // The runtime's Lexer.ReportError neither counts nor keeps the error.
            state.syntaxErrors++;
            // Each message starts with the runtime's "line L:C" header, the same form the parser
            // uses for its unknown-function messages.
            Errors.Add(GetErrorHeader(e) + " " + GetErrorMessage(e, TokenNames));
        }

        /// <summary>
        /// The loop repeats only when a token attempt fails. Each pass returns a token, returns EOF
        /// at the end of the text, or reports an error and tries again from where the failed
        /// attempt left the input.
        /// </summary>
        public override IToken NextToken()
        {
            while (true)
            {
                // Per-token state is cleared and the start captured before matching, because Emit
                // and Text build the token from tokenStartCharIndex to the current index; a stale
                // channel would leave the next token hidden.
                state.token = null;
                state.channel = TokenChannels.Default;
                state.tokenStartCharIndex = input.Index;
                state.tokenStartCharPositionInLine = input.CharPositionInLine;
                state.tokenStartLine = input.Line;
                state.text = null;
                // End of text is checked here, so NextToken does not enter mTokens at the end of
                // the input.
                if (input.LA(1) == CharStreamConstants.EndOfFile)
                {
                    return GetEndOfFileToken();
                }

                try
                {
                    mTokens();
                    return Emit();
                }
                catch (RecognitionException re)
                {
                    // Text the failed attempt did consume is dropped. An unterminated "abc yields
                    // one error, and the next pass sees end of text and returns EOF.
                    ReportError(re);
                    // Pass over the bad character, unless the error came at the end of the text.
                    if (input.Index == state.tokenStartCharIndex && input.LA(1) != CharStreamConstants.EndOfFile)
                    {
                        input.Consume();
                    }
                }
            }
        }

        /// <summary>
        /// Each branch consumes the token's characters and sets state.type; some also set the
        /// channel or move variableState.
        /// </summary>
        public override void mTokens()
        {
            int c = input.LA(1);

            // Inside '@[...]' the usual rules do not apply, so spaces and punctuation become part
            // of the name.
            if (variableState == 2)
            {
                mVariablePart(c);
                return;
            }

            // This handles the text right after '@', or after '::' in an unbracketed name.
            // Example: "@User::x" gives AT, USER, COLONCOLON, IDENTIFIER, and the mode stays 1
            // until x.
            if (variableState == 1)
            {
                if (c == '[')
                {
                    input.Consume();
                    state.type = LBRACKET;
                    variableState = 2;
                    return;
                }

                if (c == ':' && input.LA(2) == ':')
                {
                    Match("::");
                    state.type = COLONCOLON;
                    return;
                }

                // Unlike ordinary identifiers, a variable name may start with '$'; the characters
                // after it are letters, digits or '_'.
                if (c == '$' || c == '_' || char.IsLetter((char)c))
                {
                    input.Consume();
                    while (IsIdentifierPart(input.LA(1)))
                    {
                        input.Consume();
                    }

                    state.type = IsUser() ? USER : IDENTIFIER;
                    // The mode stays 1 only while '::' follows, so the name after it is also read
                    // as a variable part.
                    if (!(input.LA(1) == ':' && input.LA(2) == ':'))
                    {
                        variableState = 0;
                    }

                    return;
                }

                // Any other character after '@' ends variable mode and is lexed normally, so "@ x"
                // gives AT, WS, then an ordinary IDENTIFIER.
                variableState = 0;
            }

            switch (c)
            {
                case ' ':
                case '\t':
                case '\r':
                case '\n':
                    // A run of spaces, tabs and line breaks becomes one WS token.
                    while (input.LA(1) == ' ' || input.LA(1) == '\t' || input.LA(1) == '\r' || input.LA(1) == '\n')
                    {
                        input.Consume();
                    }

                    state.type = WS;
                    // The hidden channel keeps WS out of the parser's view while it stays in the
                    // token stream.
                    state.channel = Hidden;
                    return;
                case '"':
                    mString();
                    return;
                case '[':
                    // A bracketed identifier keeps its brackets in the token text.
                    input.Consume();
                    // Everything up to ']' is kept, spaces and dots included, so "[My Col.1]" is
                    // one IDENTIFIER. At the end of the text, Match(']') fails and the error is
                    // reported.
                    while (input.LA(1) != ']' && input.LA(1) != CharStreamConstants.EndOfFile)
                    {
                        input.Consume();
                    }

                    Match(']');
                    state.type = IDENTIFIER;
                    return;
                case '@':
                    input.Consume();
                    state.type = AT;
                    variableState = 1;
                    return;
                case '+': Single(MASTER); return;
                case '-': Single(HYPHEN); return;
                case '*': Single(ASTERISK); return;
                case '/': Single(SOLIDUS); return;
                case '%': Single(PERCENT); return;
                case '?': Single(QUESTION); return;
                case ':': Single(COLON); return;
                case '(': Single(LPAREN); return;
                case ')': Single(RPAREN); return;
                case ']': Single(RBRACKET); return;
                case ',': Single(COMMA); return;
                case '^': Single(CIRCUMFLEX); return;
                case '~': Single(TILDE); return;
                // Double picks the two-character type when the second character follows: "||" is
                // OR, and a lone '|' is PIPE.
                case '|': Double('|', OR, PIPE); return;
                case '&': Double('&', AND, AMPERSAND); return;
                // '!' followed by '=' is NE; otherwise it is NOT.
                case '!': Double('=', NE, NOT); return;
                case '>': Double('=', GE, GT); return;
                case '<': Double('=', LE, LT); return;
                // A single '=' is not an operator: Match("==") fails on it and the error is
                // reported.
                case '=':
                    Match("==");
                    state.type = EQUALS;
                    return;
                case '.':
                    // A dot starts a number only when a digit follows, so ".5" is a REAL_NUMBER
                    // while the dot in "[a].[b]" is DOT.
                    if (IsDigit(input.LA(2)))
                    {
                        mNumber();
                    }
                    else
                    {
                        Single(DOT);
                    }

                    return;
            }

            if (IsDigit(c))
            {
                mNumber();
                return;
            }

            // The c > 0 test keeps the end-of-text value -1 out of the char cast. Unlike names
            // after '@', these identifiers cannot start with '$'.
            if (c == '_' || (c > 0 && char.IsLetter((char)c)))
            {
                input.Consume();
                while (IsIdentifierPart(input.LA(1)))
                {
                    input.Consume();
                }

                // Text is the span consumed so far. True or false in any case becomes
                // BOOLEAN_LITERAL; every other word, such as NULL or DT_WSTR, stays IDENTIFIER for
                // the parser to interpret.
                string text = Text.ToUpperInvariant();
                state.type = text == "TRUE" || text == "FALSE" ? BOOLEAN_LITERAL : IDENTIFIER;
                return;
            }

            // No rule starts with this character, so NextToken reports it and skips it.
            throw new NoViableAltException(string.Empty, 0, 0, input);
        }

        /// <summary>
        /// Inside "@[...]": "::", the closing bracket, or a namespace or variable name, which may
        /// hold any character but ':' and ']'.
        /// </summary>
        private void mVariablePart(int c)
        {
            // ']' closes the reference and returns the lexer to ordinary mode.
            if (c == ']')
            {
                input.Consume();
                state.type = RBRACKET;
                variableState = 0;
                return;
            }

            // A lone ':' inside the brackets fails Match("::").
            if (c == ':')
            {
                Match("::");
                state.type = COLONCOLON;
                return;
            }

            // Here c is neither ':' nor ']', and NextToken returns before reaching this method at
            // end of text, so at least one character is consumed. Example: "@[User::My Var]" gives
            // AT, LBRACKET, USER, COLONCOLON, IDENTIFIER "My Var", RBRACKET.
            while (input.LA(1) != ':' && input.LA(1) != ']' && input.LA(1) != CharStreamConstants.EndOfFile)
            {
                input.Consume();
            }

            // IsUser trims the name, so " User " inside the brackets still yields USER.
            state.type = IsUser() ? USER : IDENTIFIER;
        }

        /// <summary>
        /// A string in double quotes; a backslash escapes the next character. The token keeps its
        /// quotes and escapes.
        /// </summary>
        private void mString()
        {
            Match('"');
            while (input.LA(1) != '"')
            {
                // Reaching the end of the text before the closing quote is an unterminated string,
                // thrown as a mismatch on the quote.
                if (input.LA(1) == CharStreamConstants.EndOfFile)
                {
                    throw new MismatchedTokenException('"', input);
                }

                // The backslash and the character after it are both consumed, so an escaped quote
                // does not end the string. A backslash as the last character also leaves the
                // string unterminated.
                if (input.LA(1) == '\\')
                {
                    input.Consume();
                    if (input.LA(1) == CharStreamConstants.EndOfFile)
                    {
                        throw new MismatchedTokenException('"', input);
                    }
                }

                input.Consume();
            }

            Match('"');
            state.type = STRING_LITERAL;
        }

        /// <summary>
        /// Digits with an optional fraction and exponent, then a suffix: U and L (integers), or F
        /// and L (real numbers); "0x" followed by hex digits is a hex literal.
        /// </summary>
        private void mNumber()
        {
            // 'X' matches a lower-case x only because the lookahead is upper-cased. With no hex
            // digit after "0x", only the 0 becomes an INTEGER, and the x starts a new token.
            if (input.LA(1) == '0' && input.LA(2) == 'X' && IsHexDigit(input.LA(3)))
            {
                input.Consume();
                input.Consume();
                while (IsHexDigit(input.LA(1)))
                {
                    input.Consume();
                }

                state.type = HEX_LITERAL;
                return;
            }

            bool isReal = false;
            while (IsDigit(input.LA(1)))
            {
                input.Consume();
            }

            // A dot followed by '[' is left as a DOT token rather than a fraction. Otherwise the
            // dot and any digits after it make the number real, so "1." counts as real.
            if (input.LA(1) == '.' && input.LA(2) != '[')
            {
                isReal = true;
                input.Consume();
                while (IsDigit(input.LA(1)))
                {
                    input.Consume();
                }
            }

            // An exponent needs a digit after E, or a sign and then a digit; the two Consume calls
            // take the E and that digit or sign. "2E+3" is real, while in "2Ex" the number ends at
            // 2 and "Ex" becomes an identifier.
            if (input.LA(1) == 'E' && (IsDigit(input.LA(2)) || ((input.LA(2) == '+' || input.LA(2) == '-') && IsDigit(input.LA(3)))))
            {
                isReal = true;
                input.Consume();
                input.Consume();
                while (IsDigit(input.LA(1)))
                {
                    input.Consume();
                }
            }

            if (isReal)
            {
                // A real number takes at most one suffix letter, F or L.
                if (input.LA(1) == 'F' || input.LA(1) == 'L')
                {
                    input.Consume();
                }

                state.type = REAL_NUMBER;
                return;
            }

            // An integer takes up to two of U and L in any order, so "10UL", "10LU" and "10LL"
            // each end after the suffix; a third letter starts a new token.
            for (int i = 0; i < 2 && (input.LA(1) == 'U' || input.LA(1) == 'L'); i++)
            {
                input.Consume();
            }

            state.type = INTEGER;
        }

        private void Single(int type)
        {
            input.Consume();
            state.type = type;
        }

        private void Double(int second, int doubleType, int singleType)
        {
            input.Consume();
            if (input.LA(1) == second)
            {
                input.Consume();
                state.type = doubleType;
            }
            else
            {
                state.type = singleType;
            }
        }

        /// <summary>
        /// Text is the token so far. Trimming matters for names read inside brackets, which may
        /// carry spaces.
        /// </summary>
        private bool IsUser()
        {
            return string.Equals(Text.Trim(), "USER", System.StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsDigit(int c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Only upper-case letters count, matching the upper-cased lookahead.
        /// </summary>
        private static bool IsHexDigit(int c)
        {
            return IsDigit(c) || (c >= 'A' && c <= 'F');
        }

        /// <summary>
        /// The c &gt; 0 test rules out end of text, and '$' is not accepted after the first
        /// character.
        /// </summary>
        private static bool IsIdentifierPart(int c)
        {
            return c == '_' || (c > 0 && char.IsLetterOrDigit((char)c));
        }
    }
}
