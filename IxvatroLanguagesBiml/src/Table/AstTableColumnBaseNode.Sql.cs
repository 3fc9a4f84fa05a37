namespace Ixvatro.Languages.Biml.Table
{
    public abstract partial class AstTableColumnBaseNode
    {
        /// <summary>
        /// The column name in brackets, as T-SQL writes it: [CustomerId].
        /// </summary>
        public string QualifiedName
        {
            get { return "[" + Name + "]"; }
        }

        /// <summary>
        /// The type values of the column take: for a column that references another table, the
        /// type of the key column it points to; otherwise its own.
        /// </summary>
        public System.Data.DbType ReferencedDataType
        {
            get
            {
                AstTableColumnBaseNode referenced = ReferencedColumn;
                return referenced == null ? DataType : referenced.DataType;
            }
        }

        public int ReferencedLength
        {
            get
            {
                AstTableColumnBaseNode referenced = ReferencedColumn;
                return referenced == null ? Length : referenced.Length;
            }
        }

        /// <summary>
        /// The key column a reference column points to; null for any other column.
        /// </summary>
        public AstTableColumnBaseNode ReferencedColumn
        {
            get
            {
                var multipleColumnReference = this as AstMultipleColumnTableReferenceNode;
                if (multipleColumnReference != null)
                {
                    return multipleColumnReference.ForeignColumn == this ? null : multipleColumnReference.ForeignColumn;
                }

                var tableReference = this as AstTableColumnTableReferenceNode;
                if (tableReference == null || tableReference.Table == null || tableReference.Table.PreferredKey == null || tableReference.Table.PreferredKey.Columns.Count == 0)
                {
                    return null;
                }

                AstTableColumnBaseNode keyColumn = tableReference.Table.PreferredKey.Columns[0].Column;
                return keyColumn == this ? null : keyColumn;
            }
        }

        /// <summary>
        /// True when the column's value is computed from an expression.
        /// </summary>
        public bool IsComputed
        {
            get { return !string.IsNullOrEmpty(Computed); }
        }

        /// <summary>
        /// True when the column has an identity increment of its own (0 is unset, as the schema
        /// importer writes 1 for auto-increment columns) or an identity key of the table holds it.
        /// </summary>
        public bool IsIdentityColumn
        {
            get
            {
                if (IdentityIncrement != 0)
                {
                    return true;
                }

                var table = FirstParent<AstTableNode>();
                if (table == null)
                {
                    return false;
                }

                foreach (AstTableKeyBaseNode key in table.Keys)
                {
                    if (key is AstTableIdentityNode)
                    {
                        foreach (AstTableKeyColumnNode keyColumn in key.Columns)
                        {
                            if (keyColumn.Column == this)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
    }
}
