/*
 * Groups a Biml external column node with the SSIS data type chosen for it and its column type
 * specification; each can be replaced after construction.
 */
namespace Ixvatro.Biml.SsisEmitter.IR
{
    using Languages.Biml.Transformation;
    using Ixvatro.Utility.Database.Specification;
    using Ixvatro.Utility.DataType;

    public class ExternalColumnInfo
    {
        public ExternalColumnInfo(AstDataflowExternalColumnNode externalColumnNode, SsisDataType dataType, IColumnTypeSpecification columnTypeSpecification)
        {
            this.ExternalColumnNode = externalColumnNode;
            this.SsisDataType = dataType;
            this.ColumnTypeSpecification = columnTypeSpecification;
        }

        public AstDataflowExternalColumnNode ExternalColumnNode { get; set; }
        public SsisDataType SsisDataType { get; set; }
        public IColumnTypeSpecification ColumnTypeSpecification { get; set; }
    }
}
