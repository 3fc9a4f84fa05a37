namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// Object that defines the metadata of a column with a UserDefined column
    /// </summary>
    public class ColumnUserTypeSpecification
    {
        /// <summary>
        /// Holds a column's user-defined type name beside its base type. All three values are fixed
        /// at construction.
        /// </summary>
        public ColumnUserTypeSpecification(string columnName, string columnUserType, string columnBaseType)
        {
            ColumnName = columnName;
            UserType = columnUserType;
            BaseType = columnBaseType;
        }

        public string ColumnName { get; private set; }

        public string UserType { get; private set; }
        
        public string BaseType { get; private set; }
    }
}
