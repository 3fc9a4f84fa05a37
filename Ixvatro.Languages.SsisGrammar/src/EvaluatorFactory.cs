/*
 * Turns a parsed expression tree into a tree of evaluators by switching on each node's token type
 * and recursing into its children, so a node's operands are built before its own evaluator.
 * Literals become LiteralEvaluator instances, and arithmetic, logical, comparison, cast and
 * conditional nodes become their operator evaluators. Variables and columns become lookups by
 * name. A HEX_LITERAL node yields an EvaluationResult directly, since that struct is itself an
 * evaluator, and any unhandled token type raises NotImplementedException.
 */
using Antlr.Runtime.Tree;
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.DataType.Ssis;
using Ixvatro.Utility.GenericMath;

namespace Ixvatro.Languages.SsisGrammar
{
    internal static class EvaluatorFactory
    {
        public static IEvaluator Create(ITree tree)
        {
            switch (tree.Type)
            {
                // integer literals
                case SsisGrammarParser.INTEGER:
                    return new LiteralEvaluator(SsisConverter.ToTypedInteger(tree.Text));
                // floating-point literals
                case SsisGrammarParser.REAL_NUMBER:
                    return new LiteralEvaluator(SsisConverter.ToTypedFloat(tree.Text));
                // boolean literals
                case SsisGrammarParser.BOOLEAN_LITERAL:
                    return new LiteralEvaluator(bool.Parse(tree.Text));
                // string literals
                case SsisGrammarParser.STRING_LITERAL:
                    // Strips the first and last characters, which hold the quote marks. Text of
                    // two characters or fewer, such as an empty pair of quotes, becomes an empty
                    // string, and escape sequences inside are left as written.
                    return new LiteralEvaluator(tree.Text.Length > 2
                        ? tree.Text.Substring(1, tree.Text.Length - 2)
                        : string.Empty);

                // operators
                case SsisGrammarParser.UMINUS:
                    // Unary minus has a single child, so it reuses the binary evaluator with a
                    // null right operand.
                    return new BinaryOperatorEvaluator(CalculatorOperation.Negation, Create(tree.GetChild(0)), null, true, 0);
                case SsisGrammarParser.MASTER:
                    return new BinaryOperatorEvaluator(CalculatorOperation.Addition, Create(tree.GetChild(0)), Create(tree.GetChild(1)), false, 0);
                case SsisGrammarParser.HYPHEN:
                    // Children are passed left then right, so for Minus, Division and Modulo the
                    // first child is the left operand; for example, 7 - 2 keeps 7 as left.
                    return new BinaryOperatorEvaluator(CalculatorOperation.Minus, Create(tree.GetChild(0)), Create(tree.GetChild(1)), false, 0);
                case SsisGrammarParser.ASTERISK:
                    return new BinaryOperatorEvaluator(CalculatorOperation.Multiplication, Create(tree.GetChild(0)), Create(tree.GetChild(1)), false, 0);
                case SsisGrammarParser.SOLIDUS:
                    return new BinaryOperatorEvaluator(CalculatorOperation.Division, Create(tree.GetChild(0)), Create(tree.GetChild(1)), false, 0);
                case SsisGrammarParser.PERCENT:
                    return new BinaryOperatorEvaluator(CalculatorOperation.Modulo, Create(tree.GetChild(0)), Create(tree.GetChild(1)), false, 0);

                // logical operators
                case SsisGrammarParser.OR:
                    return new LogicalOperatorEvaluator(LogicalOperator.LogicalOr, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.AND:
                    return new LogicalOperatorEvaluator(LogicalOperator.LogicalAnd, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.NOT:
                    // NOT has one operand, so a constant false fills the second slot that the
                    // logical evaluator expects.
                    return new LogicalOperatorEvaluator(LogicalOperator.LogicalNot, Create(tree.GetChild(0)),
                        new LiteralEvaluator(false));
                case SsisGrammarParser.EQUALS:
                    return new ComparisonOperatorEvaluator(ComparisonOperator.Equals, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.NE:
                    return new ComparisonOperatorEvaluator(ComparisonOperator.NotEquals, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.GT:
                    return new ComparisonOperatorEvaluator(ComparisonOperator.GreaterThan, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.LT:
                    return new ComparisonOperatorEvaluator(ComparisonOperator.LessThan, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.GE:
                    return new ComparisonOperatorEvaluator(ComparisonOperator.GreaterThanEqualTo, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.LE:
                    return new ComparisonOperatorEvaluator(ComparisonOperator.LessThanEqualTo, Create(tree.GetChild(0)), Create(tree.GetChild(1)));
                case SsisGrammarParser.CAST:
                    // The cast node's first child holds the target type name as its own first
                    // child, followed by optional type arguments from index 1 onward. The second
                    // child is the expression being cast.
                    var castString = tree.GetChild(0).GetChild(0);
                    var castArgs = GetArgList(tree.GetChild(0), 1);
                    return new CastOperatorEvaluator(castString.Text, castArgs, Create(tree.GetChild(1)));
                case SsisGrammarParser.QUESTION:
                    return new ConditionalEvaluator(Create(tree.GetChild(0)), Create(tree.GetChild(1)), Create(tree.GetChild(2)));

                case SsisGrammarParser.FUNCTION:
                    // Function names are upper-cased and stripped of brackets so that later
                    // lookups ignore case and bracket quoting; for example, [GetDate] becomes
                    // GETDATE.
                    return new FunctionEvaluator(CleanIdentifierText(tree.GetChild(0).Text),
                        GetArgList(tree.GetChild(1), 0));
                case SsisGrammarParser.SSIS_VARIABLE:
                    // A USER token is written as "User" whatever case it had in the text, while
                    // other namespaces keep their text as written. The two parts are joined with
                    // "::", so a variable Count in the user namespace becomes User::Count.
                    string scope = tree.GetChild(0).Type == SsisGrammarLexer.USER ? "User" : tree.GetChild(0).Text;
                    string name = tree.GetChild(1).Text;
                    string fiName = scope + "::" + name;

                    return new VariableEvaluator(fiName);
                case SsisGrammarParser.SSIS_IDENTIFIER:
                    // Reuses Expression's identifier parsing, so qualifier and name are
                    // unbracketed the same way there and here.
                    var ssisColumn = Expression.CreateIdentifier(tree);
                    return new ColumnEvaluator(ssisColumn.Component, ssisColumn.Name);
                case SsisGrammarParser.HEX_LITERAL:
                    // Stores the first child's text as a string value; no hex decoding happens at
                    // this point.
                    var binaryResult = new EvaluationResult(tree.GetChild(0).ToString());
                    return binaryResult;
                default:
                    throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture,
                        "Tree type {0} is not implemented", tree.Type));
            }
        }

        private static string CleanIdentifierText(string text)
        {
            // For example, "[substring]" becomes "SUBSTRING".
            return text.ToUpperInvariant().Replace("[", string.Empty).Replace("]", string.Empty);
        }

        /// <summary>
        /// Builds evaluators for the children from startIndex onward, in order, and returns an
        /// empty list when there are none.
        /// </summary>
        private static List<IEvaluator> GetArgList(ITree node, int startIndex)
        {
            var args = new List<IEvaluator>();
            for (int i = startIndex; i < node.ChildCount; i++)
            {
                args.Add(Create(node.GetChild(i)));
            }
            return args;
        }
    }
}
