using System.Globalization;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// A package variable or parameter. Name is the qualified "Namespace::Name" under which
    /// EvaluationContext.Variables holds it and VariableEvaluator looks it up.
    /// </summary>
    public class SsisVariable : IEvaluator
    {
        public SsisVariable(string variableNamespace, string name, Expression expression, EvaluationResult value)
        {
            Namespace = variableNamespace;
            LocalName = name;
            Name = string.Format(CultureInfo.InvariantCulture, "{0}::{1}", variableNamespace, name);
            Expression = expression;
            Value = value;
        }

        public Expression Expression { get; private set; }

        public string LocalName { get; private set; }

        public string Name { get; private set; }

        public string Namespace { get; private set; }

        public EvaluationResult Value { get; private set; }

        /// <summary>
        /// A variable that evaluates as an expression yields its expression's result in this
        /// context; otherwise its stored value.
        /// </summary>
        public EvaluationResult Evaluate(EvaluationContext context)
        {
            return Expression != null ? Expression.Evaluate(context) : Value;
        }
    }
}
