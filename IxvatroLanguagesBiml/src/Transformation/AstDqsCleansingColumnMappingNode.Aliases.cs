namespace Ixvatro.Languages.Biml.Transformation
{
    /// <summary>
    /// The names of the columns DQS cleansing adds for a mapped column: the alias when one is
    /// given, otherwise the column name with the column's role appended, as "City_Output".
    /// </summary>
    public partial class AstDqsCleansingColumnMappingNode
    {
        public string RenderedOutputAlias
        {
            get { return string.IsNullOrEmpty(OutputAlias) ? ColumnName + "_Output" : OutputAlias; }
        }

        public string RenderedConfidenceAlias
        {
            get { return string.IsNullOrEmpty(ConfidenceAlias) ? ColumnName + "_Confidence" : ConfidenceAlias; }
        }

        public string RenderedReasonAlias
        {
            get { return string.IsNullOrEmpty(ReasonAlias) ? ColumnName + "_Reason" : ReasonAlias; }
        }

        public string RenderedStatusAlias
        {
            get { return string.IsNullOrEmpty(StatusAlias) ? ColumnName + "_Status" : StatusAlias; }
        }
    }
}
