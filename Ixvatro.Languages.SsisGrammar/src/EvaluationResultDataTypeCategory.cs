namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// The family an SSIS data type belongs to, as EvaluationResult.ResultCategory reports it.
    /// </summary>
    public enum EvaluationResultDataTypeCategory
    {
        None,
        Boolean,
        DateTime,
        Time,
        Integer,
        Floating,
        Fixed,
        Binary,
        String
    }
}
