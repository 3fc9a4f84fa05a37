namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// Object that defines the metadata of a contraint
    /// </summary>
    public class ConstraintSpecification
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="constraintSchema">The name of the schema containing the constraint.</param>
        /// <param name="constraintName">The constraint name.</param>
        /// <param name="constraintType">The constraint type. Foreign, Primary, Check, Unique.</param>
        /// <param name="tableSchema">The name of the schema containing the table.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="columnName">The column the constraint is defined on</param>
        /// <param name="uniqueConstraintName">If the constraint definition is Unique, the constraint name.</param>
        /// <param name="uniqueConstraintSchema">If the constraint definition is Unique, the name of the schema containing the constraint.</param>
        /// <param name="ordinalPosition">Ordinal position of the column in the referential constraint.</param>
        public ConstraintSpecification(string constraintSchema, string constraintName, string constraintType, string tableSchema, string tableName, string columnName, string uniqueConstraintName, string uniqueConstraintSchema, int ordinalPosition)
        {
            // Values are stored as given, with no validation. ConstraintType is free text, so
            // comparing it with Foreign, Primary, Check or Unique depends on the casing the caller
            // supplied. A constraint over several columns is described by one instance per column,
            // told apart by OrdinalPosition. Unlike the other specification types, every property
            // here has a public setter, so an instance can change after construction.
            ConstraintSchema = constraintSchema;
            ConstraintName = constraintName;
            ConstraintType = constraintType;
            TableSchema = tableSchema;
            TableName = tableName;
            ColumnName = columnName;
            UniqueConstraintName = uniqueConstraintName;
            UniqueConstraintSchema = uniqueConstraintSchema;
            OrdinalPosition = ordinalPosition;
        }
        #endregion

        /// <summary>
        /// The name of the schema containing the constraint.
        /// </summary>
        public string ConstraintSchema { get; set; }
        /// <summary>
        /// The name of the constraint.
        /// </summary>
        public string ConstraintName { get; set; }
        /// <summary>
        /// The type of the constraint. Foreign, Primary, Check, Unique.
        /// </summary>
        public string ConstraintType { get; set; }
		/// <summary>
		/// The name of the schema containing the table.
		/// </summary>
		public string TableSchema { get; set; }
        /// <summary>
        /// The name of the table.
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// The name of the column.
        /// </summary>
        public string ColumnName { get; set; }
        /// <summary>
        /// If the constraint definition is Unique, the constraint name.
        /// </summary>
        public string UniqueConstraintName { get; set; }
        /// <summary>
        /// If the constraint definition is Unique, the name of the schema containing
        /// the constraint.
        /// </summary>
        public string UniqueConstraintSchema { get; set; }
        /// <summary>
        /// Ordinal position of the column in the referential constraint.
        /// </summary>
        public int OrdinalPosition { get; set; }
    }
}
