/*
 * Builds a syntax tree from the lexer's tokens. prog parses a whole expression and ssisIdentifier
 * a lone column reference; both go through Rule, which records the start and stop tokens and turns
 * a thrown RecognitionException into a reported error. expression descends through one method per
 * precedence level, from the conditional down to unary and primary, and BinaryLevel serves the
 * nine binary levels. TreeAdaptor makes every node, and the text of made-up roots comes from the
 * lexer's tokenNames, so both classes must keep the same token numbers. Failures show in Errors
 * and the error count, and a rule that throws also leaves its tree null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Parser for the SSIS expression language, written by hand against the ANTLR 3 runtime: a
    /// recursive descent over the precedence levels, building CommonTree nodes through
    /// TreeAdaptor.
    /// </summary>
    /// <remarks>
    /// Tree shapes, as EvaluatorFactory reads them: binary operators ^(op left right); unary minus
    /// ^(UMINUS e) and ^(NOT e); casts ^(CAST ^(CAST_TYPE typeName arg*) operand); conditionals
    /// ^(QUESTION whenTrue whenFalse condition), the condition last; functions
    /// ^(FUNCTION name ^(ARGUMENTS arg*)); variables ^(SSIS_VARIABLE namespace name); columns
    /// ^(SSIS_IDENTIFIER [component] column), whose token range covers the column's tokens.
    /// Parentheses leave no node. The first syntax error stops the rule; it is counted in
    /// NumberOfSyntaxErrors and its message kept in Errors.
    /// </remarks>
    public class SsisGrammarParser : Parser
    {
        #region Token types

        /// <summary>
        /// Each value is taken from the lexer, so lexer tokens carry these types and lookups in
        /// tokenNames line up.
        /// </summary>
        public const int EOF = SsisGrammarLexer.EOF;
        public const int WS = SsisGrammarLexer.WS;
        public const int INTEGER = SsisGrammarLexer.INTEGER;
        public const int REAL_NUMBER = SsisGrammarLexer.REAL_NUMBER;
        public const int STRING_LITERAL = SsisGrammarLexer.STRING_LITERAL;
        public const int BOOLEAN_LITERAL = SsisGrammarLexer.BOOLEAN_LITERAL;
        public const int HEX_LITERAL = SsisGrammarLexer.HEX_LITERAL;
        public const int IDENTIFIER = SsisGrammarLexer.IDENTIFIER;
        public const int USER = SsisGrammarLexer.USER;
        public const int MASTER = SsisGrammarLexer.MASTER;
        public const int HYPHEN = SsisGrammarLexer.HYPHEN;
        public const int ASTERISK = SsisGrammarLexer.ASTERISK;
        public const int SOLIDUS = SsisGrammarLexer.SOLIDUS;
        public const int PERCENT = SsisGrammarLexer.PERCENT;
        public const int OR = SsisGrammarLexer.OR;
        public const int AND = SsisGrammarLexer.AND;
        public const int NOT = SsisGrammarLexer.NOT;
        public const int EQUALS = SsisGrammarLexer.EQUALS;
        public const int NE = SsisGrammarLexer.NE;
        public const int GT = SsisGrammarLexer.GT;
        public const int LT = SsisGrammarLexer.LT;
        public const int GE = SsisGrammarLexer.GE;
        public const int LE = SsisGrammarLexer.LE;
        public const int QUESTION = SsisGrammarLexer.QUESTION;
        public const int COLON = SsisGrammarLexer.COLON;
        public const int COLONCOLON = SsisGrammarLexer.COLONCOLON;
        public const int LPAREN = SsisGrammarLexer.LPAREN;
        public const int RPAREN = SsisGrammarLexer.RPAREN;
        public const int LBRACKET = SsisGrammarLexer.LBRACKET;
        public const int RBRACKET = SsisGrammarLexer.RBRACKET;
        public const int COMMA = SsisGrammarLexer.COMMA;
        public const int DOT = SsisGrammarLexer.DOT;
        public const int AT = SsisGrammarLexer.AT;
        public const int AMPERSAND = SsisGrammarLexer.AMPERSAND;
        public const int PIPE = SsisGrammarLexer.PIPE;
        public const int CIRCUMFLEX = SsisGrammarLexer.CIRCUMFLEX;
        public const int TILDE = SsisGrammarLexer.TILDE;
        public const int UMINUS = SsisGrammarLexer.UMINUS;
        public const int CAST = SsisGrammarLexer.CAST;
        public const int CAST_TYPE = SsisGrammarLexer.CAST_TYPE;
        public const int FUNCTION = SsisGrammarLexer.FUNCTION;
        public const int ARGUMENTS = SsisGrammarLexer.ARGUMENTS;
        public const int SSIS_VARIABLE = SsisGrammarLexer.SSIS_VARIABLE;
        public const int SSIS_IDENTIFIER = SsisGrammarLexer.SSIS_IDENTIFIER;

        #endregion Token types

        /// <summary>
        /// The functions of the expression language; any other name is a syntax error.
        /// </summary>
        private static readonly HashSet<string> FunctionNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ABS", "CEILING", "EXP", "FLOOR", "LN", "LOG", "POWER", "ROUND", "SIGN", "SQUARE", "SQRT",
            "CODEPOINT", "FINDSTRING", "HEX", "LEFT", "LEN", "LOWER", "LTRIM", "REPLACE", "REPLICATE",
            "REVERSE", "RIGHT", "RTRIM", "SUBSTRING", "TOKEN", "TOKENCOUNT", "TRIM", "UPPER",
            "DATEADD", "DATEDIFF", "DATEPART", "DAY", "GETDATE", "GETUTCDATE", "MONTH", "YEAR",
            "ISNULL", "REPLACENULL", "NULL"
        };

        public SsisGrammarParser(ITokenStream input)
            : base(input)
        {
            // Errors must exist before any rule runs, since ReportError and function both add to
            // it.
            TreeAdaptor = new CommonTreeAdaptor();
            Errors = new List<string>();
        }

        /// <summary>
        /// One message per parser error, each starting with its line and column.
        /// </summary>
        public IList<string> Errors { get; private set; }

        /// <summary>
        /// The adaptor can be replaced, but it must create CommonTree nodes, because Node and
        /// Imaginary cast every node they create.
        /// </summary>
        public ITreeAdaptor TreeAdaptor { get; set; }

        public override string[] TokenNames
        {
            // The parser shares the lexer's table, indexed by token type, for its error messages.
            get { return SsisGrammarLexer.tokenNames; }
        }

        public override string GrammarFileName
        {
            get { return "SsisGrammar.g"; }
        }

        public override void ReportError(RecognitionException e)
        {
            // Rule calls this once for each failed rule; function adds its unknown-name messages
            // directly, not through here.
            state.syntaxErrors++;
            Errors.Add(GetErrorHeader(e) + " " + GetErrorMessage(e, TokenNames));
        }

        #region Rules

        /// <summary>
        /// prog : expression EOF ;
        /// </summary>
        public AstParserRuleReturnScope<CommonTree, IToken> prog()
        {
            // Requiring EOF after the expression makes trailing input an error. In "1 2" the
            // expression 1 parses, MatchToken(EOF) meets an INTEGER, and the rule returns a null
            // tree with one error.
            return Rule(() =>
            {
                var tree = expression();
                MatchToken(EOF);
                return tree;
            });
        }

        /// <summary>
        /// ssisIdentifier : column EOF ; where column is [component].[column] or [column].
        /// </summary>
        public AstParserRuleReturnScope<CommonTree, IToken> ssisIdentifier()
        {
            // A column reference is parsed on its own here, so an operator or anything after the
            // column is an error.
            return Rule(() =>
            {
                var tree = column();
                MatchToken(EOF);
                return tree;
            });
        }

        /// <summary>
        /// Start is taken before any token is consumed and Stop is the last consumed token, so the
        /// pair spans the parsed text. If body throws, Tree stays null and the error is reported
        /// once. There is no recovery, so the rest of the input is left unparsed.
        /// </summary>
        private AstParserRuleReturnScope<CommonTree, IToken> Rule(Func<CommonTree> body)
        {
            var retval = new AstParserRuleReturnScope<CommonTree, IToken> { Start = input.LT(1) };
            try
            {
                retval.Tree = body();
            }
            catch (RecognitionException re)
            {
                ReportError(re);
            }

            retval.Stop = input.LT(-1);
            return retval;
        }

        // expression : logicalOr ('?' expression ':' expression)? ;
        private CommonTree expression()
        {
            // The condition is a logicalOr, so a conditional used as a condition needs
            // parentheses, while both branches are full expressions: "a ? b : c ? d : e" groups as
            // a ? b : (c ? d : e).
            var condition = logicalOr();
            if (input.LA(1) != QUESTION)
            {
                return condition;
            }

            var root = Node(MatchToken(QUESTION));
            var whenTrue = expression();
            MatchToken(COLON);
            var whenFalse = expression();
            TreeAdaptor.AddChild(root, whenTrue);
            TreeAdaptor.AddChild(root, whenFalse);
            TreeAdaptor.AddChild(root, condition);
            return root;
        }

        /// <summary>
        /// Levels run from loosest to tightest: ||, &amp;&amp;, |, ^, &amp;, equality, relational,
        /// additive, multiplicative. Each level calls the next tighter one for its operands, so "a
        /// || b &amp;&amp; c" gives ^(|| a ^(&amp;&amp; b c)).
        /// </summary>
        private CommonTree logicalOr()
        {
            return BinaryLevel(logicalAnd, OR);
        }

        private CommonTree logicalAnd()
        {
            return BinaryLevel(bitwiseOr, AND);
        }

        private CommonTree bitwiseOr()
        {
            return BinaryLevel(bitwiseXor, PIPE);
        }

        private CommonTree bitwiseXor()
        {
            return BinaryLevel(bitwiseAnd, CIRCUMFLEX);
        }

        /// <summary>
        /// '&amp;' is looser than equality, so "a &amp; b == c" gives ^(&amp; a ^(== b c)).
        /// </summary>
        private CommonTree bitwiseAnd()
        {
            return BinaryLevel(equality, AMPERSAND);
        }

        /// <summary>
        /// Equality is looser than comparison, so "1 &lt; 2 == TRUE" gives ^(== ^(&lt; 1 2) TRUE).
        /// </summary>
        private CommonTree equality()
        {
            return BinaryLevel(relational, EQUALS, NE);
        }

        private CommonTree relational()
        {
            return BinaryLevel(additive, GT, LT, GE, LE);
        }

        private CommonTree additive()
        {
            return BinaryLevel(multiplicative, MASTER, HYPHEN);
        }

        private CommonTree multiplicative()
        {
            return BinaryLevel(unary, ASTERISK, SOLIDUS, PERCENT);
        }

        /// <summary>
        /// Left-associative: operand (op operand)*, each op becoming the root of the tree so far.
        /// </summary>
        private CommonTree BinaryLevel(Func<CommonTree> operand, params int[] operators)
        {
            // Example: "10 - 4 - 3" first builds ^(- 10 4), then makes it the left child of the
            // second '-', giving ^(- ^(- 10 4) 3).
            var left = operand();
            while (Array.IndexOf(operators, input.LA(1)) >= 0)
            {
                // The root is created from the operator token before that token is consumed, so
                // the node keeps the operator's type and text.
                var root = Node(input.LT(1));
                input.Consume();
                var right = operand();
                TreeAdaptor.AddChild(root, left);
                TreeAdaptor.AddChild(root, right);
                left = root;
            }

            return left;
        }

        // unary : '-' unary | '!' unary | '~' unary | '+' unary | cast unary | primary ;
        private CommonTree unary()
        {
            // '-' becomes an UMINUS node so it differs from binary subtraction, which keeps the
            // HYPHEN type. '!' and '~' keep their own tokens as roots. A unary '+' leaves no node,
            // so "+5" is just 5.
            switch (input.LA(1))
            {
                case HYPHEN:
                    return Unary(Imaginary(UMINUS, input.LT(1)));
                case NOT:
                case TILDE:
                    return Unary(Node(input.LT(1)));
                case MASTER:
                    input.Consume();
                    return unary();
                case LPAREN:
                    // A parenthesis starts a cast only when a DT_ name is followed by ',' or ')'.
                    // "(DT_I4)x" and "(DT_STR, 10, 1252)x" are casts, while "(total + 1)" and
                    // "(DT_I4 + 1)" go to primary as grouped expressions.
                    if (IsCastType(input.LT(2)) && (input.LA(3) == COMMA || input.LA(3) == RPAREN))
                    {
                        return cast();
                    }

                    break;
            }

            return primary();
        }

        /// <summary>
        /// The caller builds the root from the operator token before this method consumes it.
        /// Operators nest, so "--x" gives ^(UMINUS ^(UMINUS x)).
        /// </summary>
        private CommonTree Unary(CommonTree root)
        {
            input.Consume();
            TreeAdaptor.AddChild(root, unary());
            return root;
        }

        // cast : '(' typeName (',' expression)* ')' unary ;
        private CommonTree cast()
        {
            // CAST takes its position from '(' and CAST_TYPE from the type name. The type must be
            // an IDENTIFIER, and each parameter after it is a full expression.
            var root = Imaginary(CAST, MatchToken(LPAREN));
            var castType = Imaginary(CAST_TYPE, input.LT(1));
            TreeAdaptor.AddChild(castType, Node(MatchToken(IDENTIFIER)));
            while (input.LA(1) == COMMA)
            {
                input.Consume();
                TreeAdaptor.AddChild(castType, expression());
            }

            MatchToken(RPAREN);
            TreeAdaptor.AddChild(root, castType);
            // The operand is a unary, not an expression, so "(DT_I4)a + b" casts only a.
            TreeAdaptor.AddChild(root, unary());
            return root;
        }

        // primary : literal | '(' expression ')' | function | variable | column ;
        private CommonTree primary()
        {
            switch (input.LA(1))
            {
                // Literal tokens become leaf nodes with their lexed text, so string nodes keep
                // their quotes and escapes.
                case INTEGER:
                case REAL_NUMBER:
                case STRING_LITERAL:
                case BOOLEAN_LITERAL:
                    var literal = Node(input.LT(1));
                    input.Consume();
                    return literal;
                case HEX_LITERAL:
                    // A hex literal is wrapped: a made-up HEX_LITERAL root over a leaf for the
                    // literal token. Both nodes are created before the token is consumed.
                    var hex = Imaginary(HEX_LITERAL, input.LT(1));
                    TreeAdaptor.AddChild(hex, Node(input.LT(1)));
                    input.Consume();
                    return hex;
                case LPAREN:
                    // Parentheses only group: the inner tree is returned as is.
                    input.Consume();
                    var inner = expression();
                    MatchToken(RPAREN);
                    return inner;
                case AT:
                    return variable();
                case IDENTIFIER:
                    // An identifier followed by '(' is a function call; any other identifier
                    // starts a column reference.
                    return input.LA(2) == LPAREN ? function() : column();
            }

            // Any other token, such as ')' or end of input, cannot start an operand.
            throw new NoViableAltException(string.Empty, 0, 0, input);
        }

        // function : IDENTIFIER '(' (expression (',' expression)*)? ')' ;
        private CommonTree function()
        {
            IToken nameToken = MatchToken(IDENTIFIER);
            // Brackets are stripped only for the lookup, so "[LEN](x)" is accepted while the name
            // node keeps the bracketed text.
            string name = nameToken.Text.Replace("[", string.Empty).Replace("]", string.Empty);
            // An unknown name is counted and recorded but does not throw, so parsing goes on and a
            // full tree comes back beside the error. Callers must check the error count, not just
            // the tree.
            if (!FunctionNames.Contains(name))
            {
                state.syntaxErrors++;
                Errors.Add(string.Format(CultureInfo.InvariantCulture, "line {0}:{1} unknown function {2}",
                    nameToken.Line, nameToken.CharPositionInLine, nameToken.Text));
            }

            var root = Imaginary(FUNCTION, nameToken);
            // ARGUMENTS takes its position from '('. An empty list, as in GETDATE(), leaves it
            // with no children.
            var arguments = Imaginary(ARGUMENTS, MatchToken(LPAREN));
            if (input.LA(1) != RPAREN)
            {
                // Only the first argument goes through Argument, since only that one may be a bare
                // type name.
                TreeAdaptor.AddChild(arguments, Argument(name));
                while (input.LA(1) == COMMA)
                {
                    input.Consume();
                    TreeAdaptor.AddChild(arguments, expression());
                }
            }

            MatchToken(RPAREN);
            // Children are attached after ')' matches: the name leaf first, then ARGUMENTS.
            TreeAdaptor.AddChild(root, Node(nameToken));
            TreeAdaptor.AddChild(root, arguments);
            return root;
        }

        /// <summary>
        /// The first argument of NULL names a type, as in NULL(DT_WSTR, 10); it becomes a string
        /// literal holding the type name.
        /// </summary>
        private CommonTree Argument(string functionName)
        {
            // Example: "NULL(DT_WSTR, 10)" gives two arguments: a STRING_LITERAL whose text is
            // DT_WSTR in double quotes, and INTEGER 10. The quotes are added so the node matches a
            // lexed string literal, whose text keeps its quotes.
            if (string.Equals(functionName, "NULL", StringComparison.OrdinalIgnoreCase) && IsCastType(input.LT(1)))
            {
                IToken typeToken = input.LT(1);
                input.Consume();
                return (CommonTree)TreeAdaptor.Create(STRING_LITERAL, typeToken, "\"" + typeToken.Text + "\"");
            }

            return expression();
        }

        // variable : '@' ('[' variableName ']' | variableName) ;
        // variableName : (namespace '::')? name ;
        private CommonTree variable()
        {
            // SSIS_VARIABLE takes its position from '@'. The brackets are optional, but once one
            // opens, the closing one is required.
            var root = Imaginary(SSIS_VARIABLE, MatchToken(AT));
            bool bracketed = input.LA(1) == LBRACKET;
            if (bracketed)
            {
                input.Consume();
            }

            // The lexer marks a name reading User as USER, so MatchName accepts USER as well as
            // IDENTIFIER.
            IToken first = MatchName();
            CommonTree scope;
            CommonTree name;
            // "@[System::StartTime]" gives ^(SSIS_VARIABLE System StartTime). "@x" gives a made-up
            // USER node with the text User, followed by x.
            if (input.LA(1) == COLONCOLON)
            {
                input.Consume();
                scope = Node(first);
                name = Node(MatchName());
            }
            else
            {
                // A name without a namespace is a user variable.
                scope = Imaginary(USER, first, "User");
                name = Node(first);
            }

            if (bracketed)
            {
                MatchToken(RBRACKET);
            }

            TreeAdaptor.AddChild(root, scope);
            TreeAdaptor.AddChild(root, name);
            return root;
        }

        // column : IDENTIFIER ('.' IDENTIFIER)? ;
        private CommonTree column()
        {
            // The root is created from the first token before that token is matched, so it takes
            // the token's position.
            var root = Imaginary(SSIS_IDENTIFIER, input.LT(1));
            IToken start = MatchToken(IDENTIFIER);
            IToken stop = start;
            TreeAdaptor.AddChild(root, Node(start));
            if (input.LA(1) == DOT)
            {
                // The dot is consumed but leaves no node.
                input.Consume();
                stop = MatchToken(IDENTIFIER);
                TreeAdaptor.AddChild(root, Node(stop));
            }

            // Token boundaries let the column's source text be read back from the token stream.
            // For "[Derived].[Total]" the start is [Derived] and the stop is [Total], with the dot
            // between them; a single name has the same start and stop.
            TreeAdaptor.SetTokenBoundaries(root, start, stop);
            return root;
        }

        #endregion Rules

        #region Helpers

        private IToken MatchName()
        {
            if (input.LA(1) == USER)
            {
                return MatchToken(USER);
            }

            return MatchToken(IDENTIFIER);
        }

        /// <summary>
        /// There is no recovery here: a mismatch throws without consuming, and Rule reports it and
        /// stops.
        /// </summary>
        private IToken MatchToken(int type)
        {
            if (input.LA(1) != type)
            {
                throw new MismatchedTokenException(type, input, TokenNames);
            }

            IToken token = input.LT(1);
            input.Consume();
            return token;
        }

        private static bool IsCastType(IToken token)
        {
            // Any identifier starting with DT_, in any case, counts as a type name; the rest of
            // the name is not checked here.
            return token.Type == IDENTIFIER && token.Text.StartsWith("DT_", StringComparison.OrdinalIgnoreCase);
        }

        private CommonTree Node(IToken token)
        {
            // Makes a leaf that carries the token's type and text.
            return (CommonTree)TreeAdaptor.Create(token);
        }

        private CommonTree Imaginary(int type, IToken from)
        {
            // The made-up node's text is its type's name from tokenNames, such as CAST, and its
            // line and position come from the given token.
            return (CommonTree)TreeAdaptor.Create(type, from, SsisGrammarLexer.tokenNames[type]);
        }

        private CommonTree Imaginary(int type, IToken from, string text)
        {
            // This overload is used where the node needs other text, as with the User scope of a
            // variable that has no namespace.
            return (CommonTree)TreeAdaptor.Create(type, from, text);
        }

        #endregion Helpers
    }
}
