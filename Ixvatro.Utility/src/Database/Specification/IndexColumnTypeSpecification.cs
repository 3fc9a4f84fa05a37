/*
 * Describes one column in an index: its name, whether it is included, and whether it sorts
 * ascending; all three values are fixed at construction and cannot be changed afterward.
 */
namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// An object that defines  a column within an index
    /// </summary>
    public class IndexColumnTypeSpecification
    {
        #region Constructor

        public IndexColumnTypeSpecification(string columnName, bool columnIsIncluded, bool columnIsSortAscending)
        {
            ColumnName = columnName;
            IsIncluded = columnIsIncluded;
            IsSortAscending = columnIsSortAscending;
        }

        #endregion

        public string ColumnName { get; private set; }

        public bool IsIncluded { get; private set; }

        public bool IsSortAscending { get; private set; }
    }
}
