namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// The data compression of a table. The values are SQL Server's data_compression codes, which
    /// providers cast to this type directly.
    /// </summary>
    public enum TableCompressionType
    {
        None = 0,
        Row = 1,
        Page = 2,
        ColumnStore = 3,
        ColumnStoreArchive = 4,
    }
}
