/*
 * Converts a flat-file format column into a new table column node, copying name, data type,
 * length, precision and scale, and taking the code page from the enclosing flat-file format when
 * there is one; a second method returns that column's Biml text.
 */
namespace Ixvatro.Biml.Extensions.ExtensionMethods
{
    using Ixvatro.Biml.Extensions.ExtensionMethods;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.FileFormat;
    using Ixvatro.Languages.Biml.Table;

    public static class FlatFileExtensions
    {
        public static AstTableColumnNode GetTableColumn(this AstFlatFileColumnNode flatFileColumn)
        {
            // The created column gets a null parent table.
            return GetTableColumn(flatFileColumn, null);
        }

        public static AstTableColumnNode GetTableColumn(this AstFlatFileColumnNode flatFileColumn, AstTableNode parentTable)
        {
            if(flatFileColumn == null)
            {
                return null;
            }

            var tableColumn = new AstTableColumnNode(parentTable)
                                  {
                                      Name = flatFileColumn.Name,
                                      DataType = flatFileColumn.DataType,
                                      Length = flatFileColumn.Length,
                                      Precision = flatFileColumn.Precision,
                                      Scale = flatFileColumn.Scale
                                  };

            // A column whose parent item is not a flat-file format keeps whatever CodePage a new
            // table column starts with.
            var parentFlatFile = flatFileColumn.ParentItem as AstFlatFileFormatNode;

            if (parentFlatFile != null)
            {
                tableColumn.CodePage = parentFlatFile.CodePage;
            }

            return tableColumn;
        }


        public static string GetTableColumnBiml(this AstFlatFileColumnNode flatFileColumn)
        {
            if (flatFileColumn == null)
            {
                return null;
            }

            // Uses the parentless overload, so the Biml comes from a column with a null parent
            // table.
            return GetTableColumn(flatFileColumn).GetBiml();
        }
    }
}
