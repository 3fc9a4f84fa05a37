namespace Ixvatro.Languages.Biml.Table
{
    public abstract partial class AstTableColumnTableReferenceBaseNode
    {
        /// <summary>
        /// The table the column points into: the referenced table, or the table of the
        /// referenced column.
        /// </summary>
        public AstTableNode ForeignTable
        {
            get
            {
                var tableReference = this as AstTableColumnTableReferenceNode;
                if (tableReference != null)
                {
                    return tableReference.Table;
                }

                var multipleColumnReference = this as AstMultipleColumnTableReferenceNode;
                return multipleColumnReference == null || multipleColumnReference.ForeignColumn == null ? null : multipleColumnReference.ForeignColumn.FirstParent<AstTableNode>();
            }
        }
    }
}
