/*
 * Holds one column name, a value text and an operator, and turns the operator into its T-SQL token
 * for comparisons or assignments. A constructor sets all three values, and after that they can
 * only be read.
 */
namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    public class TableColumnValueMapping
    {
        public string ColumnName { get; private set; }
        public string ColumnValue { get; private set; }
        public MappingOperator MappingOperator { get; private set; }

        public string OperatorString
        {
            get
            {
                switch (MappingOperator)
                {
                    case MappingOperator.CompareEqual: 
                        return "=";
                    case MappingOperator.CompareNotEqual: 
                        return "<>";
                    case MappingOperator.CompareGreaterThan: 
                        return ">";
                    case MappingOperator.CompareLessThan: 
                        return "<";
                    case MappingOperator.CompareGreaterThanOrEqual: 
                        return ">=";
                    case MappingOperator.CompareLessThanOrEqual: 
                        return "<=";
                    // IS and IS NOT are the T-SQL forms that test against NULL, since = and <> do
                    // not match NULL.
                    case MappingOperator.CompareIs: 
                        return "IS";
                    case MappingOperator.CompareIsNot: 
                        return "IS NOT";
                    // Assign shares the "=" token with CompareEqual, so the token alone cannot
                    // tell an assignment from a test.
                    case MappingOperator.Assign: 
                        return "=";
                }
                // This line is reached for None and for any member not listed, so a mapping made
                // with the two-argument constructor gives null here.
                return null;
            }
        }

        /// <summary>
        /// Defaults the operator to MappingOperator.None. Use the three-argument form when an
        /// operator token is needed.
        /// </summary>
        public TableColumnValueMapping(string columnName, string columnValue) : this(columnName, columnValue, MappingOperator.None)
        {
        }

        public TableColumnValueMapping(string columnName, string columnValue, MappingOperator mappingOperator)
        {
            ColumnName = columnName;
            ColumnValue = columnValue;
            MappingOperator = mappingOperator;
        }
    }
}
