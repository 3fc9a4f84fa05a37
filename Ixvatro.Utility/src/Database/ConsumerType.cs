namespace Ixvatro.Utility.Database
{
    /// <summary>
    /// What a database provider's type mappings and schema queries are being used for.
    /// </summary>
    public enum ConsumerType
    {
        TopLevel,
        Source,
        SSIS,
        SsisScript,
        SsasTabular,
        DataFactory,
        BizTalk,
        SchemaExtraction,
    }
}
