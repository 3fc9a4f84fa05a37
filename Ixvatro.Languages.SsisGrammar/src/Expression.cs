/*
 * Holds an expression's text and runs it through the SSIS lexer and parser on demand, raising
 * ExpressionSyntaxException when either reports errors. Evaluate parses afresh on each call, hands
 * the tree to EvaluatorFactory and evaluates it against the given context. Other entry points walk
 * the same kind of tree to list the column identifiers it references, rewrite identifiers as
 * lineage references by editing the token stream, or parse a lone identifier string into an
 * SsisColumn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Antlr.Runtime;
using Ixvatro.Languages.ANTLR;
using Antlr.Runtime.Tree;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Languages.SsisGrammar
{
    public class Expression : IEvaluator
    {
        /// <summary>
        /// No parsing happens here, so syntax errors surface only when Parse or Evaluate runs.
        /// </summary>
        public Expression(string expression)
        {
            ExpressionText = expression;
        }

        public string ExpressionText { get; private set; }

        public CommonTree Parse()
        {
            var lexer = new SsisGrammarLexer();
            var tokens = new CommonTokenStream(lexer);
            var parser = new SsisGrammarParser(tokens) { TreeAdaptor = new CommonTreeAdaptor() };
            // The character stream must be attached before prog is called, because the parser
            // pulls its tokens through this lexer.
            lexer.CharStream = new CaseInsensitiveStringStream(ExpressionText);
            AstParserRuleReturnScope<CommonTree, IToken> parserProg = parser.prog();
            // The error counts are checked after the whole parse, so every lexer and parser error
            // is gathered into one exception rather than failing at the first.
            ProcessSyntaxException(lexer, ExpressionText, parser);
                       
            return parserProg.Tree;
        }

        /// <summary>
        /// Returns the text with each column identifier replaced by its lineage id: "#{id}" when
        /// is2012 is set and "#id" otherwise. For example, [Amount] with lineage 42 becomes
        /// "#{42}". Unlike Parse, this path does not check for syntax errors.
        /// </summary>
        public string ParseExpressionWithReplacedIdentifiers(EvaluationContext context, bool is2012)
        {
            var lexer = new SsisGrammarLexer();
            var tokens = new CommonTokenStream(lexer);
            var parser = new SsisGrammarParser(tokens) { TreeAdaptor = new CommonTreeAdaptor() };
            lexer.CharStream = new CaseInsensitiveStringStream(ExpressionText);

            var nodes = ANTLRTreeNavigator.Search(parser.prog().Tree);

            foreach (var node in nodes)
            {
                if (node.Type == SsisGrammarParser.SSIS_IDENTIFIER)
                {
                    var ssisColumn = Expression.CreateIdentifier(node);
                    // The lookup uses the qualified name, and a column missing from the context
                    // aborts the rewrite with KeyNotFoundException.
                    if (context.Columns.ContainsKey(ssisColumn.QualifiedName))
                    {
                        // clear the identifier's tokens and put the column's lineage id into the first one.
                        for (int i = node.TokenStartIndex; i <= node.TokenStopIndex; i++)
                        {
                            // Blanking every token of the identifier and then writing into the
                            // first one leaves token indexes unchanged, so the positions of later
                            // identifiers stay valid and the surrounding text is kept.
                            parser.TokenStream.Get(i).Text = string.Empty;
                        }

                        parser.TokenStream.Get(node.TokenStartIndex).Text = is2012 
                            ? "#{" + context.Columns[ssisColumn.QualifiedName].LineageId + "}" 
                            : "#" + context.Columns[ssisColumn.QualifiedName].LineageId;
                    }
                    else
                    {
                        throw new KeyNotFoundException(string.Format(CultureInfo.InvariantCulture,
                            "Column {0} was not found in evaluation context. Could not re-parse expression.",
                            ssisColumn.QualifiedName));
                    }
                }
            }

            // The token stream's text joins the possibly edited token texts, giving the rewritten
            // expression.
            return parser.TokenStream.ToString();
        }

        public static SsisColumn ParseIdentifierString(string identifierExpression)
        {
            // Bare names are bracketed so the identifier rule accepts them; for example, Amount
            // becomes [Amount].
            if (!identifierExpression.StartsWith("[", StringComparison.OrdinalIgnoreCase))
            {
                identifierExpression = string.Format(CultureInfo.InvariantCulture, "[{0}]", identifierExpression);
            }

            var lexer = new SsisGrammarLexer();
            var tokens = new CommonTokenStream(lexer);
            var parser = new SsisGrammarParser(tokens) { TreeAdaptor = new CommonTreeAdaptor() };
            lexer.CharStream = new CaseInsensitiveStringStream(identifierExpression);
            var identifier = parser.ssisIdentifier().Tree;
            ProcessSyntaxException(lexer, identifierExpression, parser);
       
            // If the parse does not produce an identifier node, an empty SsisColumn is returned
            // instead of throwing.
            return identifier.Type == SsisGrammarParser.SSIS_IDENTIFIER
                    ? CreateIdentifier(identifier)
                    : new SsisColumn();
        }

        private static void ProcessSyntaxException(SsisGrammarLexer lexer, string expression, SsisGrammarParser parser)
        {
            if (lexer.NumberOfSyntaxErrors > 0 || parser.NumberOfSyntaxErrors > 0)
            {
                var exception = new ExpressionSyntaxException(
                    "Expression {0} contains syntax errors. See Exception Data member for specific errors", expression);

                foreach (var lexerException in lexer.Errors)
                {
                    exception.Data.Add(lexerException, lexerException);
                }

                foreach (var parserException in parser.Errors)
                {
                    exception.Data.Add(parserException, parserException);
                }

                throw exception;
            }
        }

        public ICollection<SsisColumn> ParseIdentifiers()
        {
            // The HashSet drops duplicates only as far as SsisColumn's equality recognises them as
            // the same column.
            var results = new HashSet<SsisColumn>();
            foreach (var node in ANTLRTreeNavigator.Search(this.Parse()))
            {
                if (node.Type == SsisGrammarParser.SSIS_IDENTIFIER)
                {
                    results.Add(CreateIdentifier(node));
                }
            }

            return results;
        }

        internal static SsisColumn CreateIdentifier(ITree tree)
        {
            // Two children means qualifier then name; otherwise only the name is present and the
            // qualifier is null. Brackets are stripped, so [Src].[Amount] gives Src and Amount,
            // and each column starts with lineage id -1 and a null value of type Null.
            string qualifier = tree.ChildCount == 2 ? tree.GetChild(0).Text.Replace("[", string.Empty).Replace("]", string.Empty) : null;
            string name = tree.ChildCount == 2 ? tree.GetChild(1).Text.Replace("[", string.Empty).Replace("]", string.Empty) : tree.GetChild(0).Text.Replace("[", string.Empty).Replace("]", string.Empty);
            return new SsisColumn(qualifier, name, "-1", new EvaluationResult(null, SsisDataType.Null, 0, 0, 0, 0));
        }

        public EvaluationResult Evaluate()
        {
            // Evaluates against a fresh, empty context, which fits expressions that use no
            // variables or columns.
            return this.Evaluate(new EvaluationContext());
        }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            // The text is re-parsed and a new evaluator tree built on every call, so repeated
            // evaluation of one expression repeats the full parse.
            return EvaluatorFactory.Create(Parse()).Evaluate(context);        }
    }
}
