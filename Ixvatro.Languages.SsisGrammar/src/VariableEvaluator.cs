/*
 * Looks the stored qualified name up in the context's variable table each time it is evaluated,
 * then delegates to the variable found, so an expression-backed variable is recomputed on every
 * evaluation.
 */
using System.Globalization;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Resolves a variable reference through the context, keyed by "Namespace::Name".
    /// </summary>
    internal class VariableEvaluator : IEvaluator
    {
        public VariableEvaluator(string qualifiedName)
        {
            QualifiedName = qualifiedName;
        }

        public string QualifiedName { get; private set; }

        public EvaluationResult Evaluate(EvaluationContext context)
        {
            SsisVariable variable;
            if (context.Variables.TryGetValue(QualifiedName, out variable))
                return variable.Evaluate(context);

            // A name missing from the context fails with an exception rather than yielding a
            // default value.
            throw new ExpressionSyntaxException(string.Format(CultureInfo.InvariantCulture,
                "Variable {0} was not found in the evaluation context.", QualifiedName));
        }
    }
}
