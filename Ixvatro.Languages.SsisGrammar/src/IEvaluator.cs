namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// A node of an evaluator tree: yields a typed result for the given context.
    /// </summary>
    public interface IEvaluator
    {
        EvaluationResult Evaluate(EvaluationContext context);
    }
}
