/*
 * Maps a column to its T-SQL type name. A column that references another takes that column's type,
 * and a non-blank custom type overrides the DbType. Otherwise the DbType picks a base name that
 * the helpers extend with a length, a precision and scale, or a fractional-second precision.
 */
using System.Data;
using System.Globalization;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    /// <summary>
    /// Writes the T-SQL type of a column from its DbType, length, precision and scale.
    /// </summary>
    public static class TSqlTypeTranslator
    {
        /// <summary>
        /// A reference column has the type of the key column it points to.
        /// </summary>
        public static string Translate(AstTableColumnBaseNode column)
        {
            // The recursion follows a chain of references until it reaches a column without one.
            // The column's own length, precision and custom type are then ignored.
            if (column.ReferencedColumn != null)
            {
                return Translate(column.ReferencedColumn);
            }

            return Translate(column.DataType, column.Length, column.Precision, column.Scale, column.CustomType);
        }

        /// <summary>
        /// A custom type is written as it is ("variant" being sql_variant). A length of -1 gives
        /// (max), a length of 0 the bare type; a precision of 0 or less, or a fraction scale below 0
        /// (unset), gives the bare type.
        /// </summary>
        public static string Translate(DbType dataType, int length, int precision, int scale, string customType)
        {
            // This is checked before the DbType, so a custom type replaces whatever DataType says.
            // The comparison with variant ignores case.
            if (!string.IsNullOrWhiteSpace(customType))
            {
                return string.Equals(customType, "variant", System.StringComparison.OrdinalIgnoreCase) ? "sql_variant" : customType;
            }

            switch (dataType)
            {
                case DbType.AnsiString:
                    return WithLength("varchar", length);
                case DbType.AnsiStringFixedLength:
                    return WithLength("char", length);
                case DbType.String:
                    return WithLength("nvarchar", length);
                case DbType.StringFixedLength:
                    return WithLength("nchar", length);
                case DbType.Binary:
                    return WithLength("varbinary", length);
                case DbType.Boolean:
                    return "bit";
                case DbType.Byte:
                    return "tinyint";
                // SQL Server's tinyint is unsigned (0 to 255), so a signed byte needs smallint.
                // Each unsigned type likewise moves up one size; for example, UInt16's 65535 does
                // not fit in smallint.
                case DbType.SByte:
                case DbType.Int16:
                    return "smallint";
                case DbType.UInt16:
                case DbType.Int32:
                    return "int";
                case DbType.UInt32:
                case DbType.Int64:
                    return "bigint";
                // No SQL Server integer type holds UInt64's largest value, 18446744073709551615,
                // which has 20 digits. It therefore becomes an exact decimal with 20 digits and no
                // fraction.
                case DbType.UInt64:
                    return "decimal(20,0)";
                case DbType.Single:
                    return "real";
                case DbType.Double:
                    return "float";
                case DbType.Currency:
                    return "money";
                case DbType.Decimal:
                    return WithPrecisionScale("decimal", precision, scale);
                case DbType.VarNumeric:
                    return WithPrecisionScale("numeric", precision, scale);
                case DbType.Date:
                    return "date";
                case DbType.DateTime:
                    return "datetime";
                case DbType.DateTime2:
                    return WithFraction("datetime2", scale);
                case DbType.DateTimeOffset:
                    return WithFraction("datetimeoffset", scale);
                case DbType.Time:
                    return WithFraction("time", scale);
                case DbType.Guid:
                    return "uniqueidentifier";
                case DbType.Xml:
                    return "xml";
                // DbType values not listed here, such as Object, fall back to sql_variant.
                default:
                    return "sql_variant";
            }
        }

        private static string WithLength(string typeName, int length)
        {
            if (length == -1)
            {
                return typeName + "(max)";
            }

            // Only positive lengths are written; for example, 50 gives varchar(50). Negative
            // lengths other than -1 also give the bare name.
            return length > 0 ? string.Format(CultureInfo.InvariantCulture, "{0}({1})", typeName, length) : typeName;
        }

        private static string WithPrecisionScale(string typeName, int precision, int scale)
        {
            if (precision <= 0)
            {
                return typeName;
            }

            // A negative scale is written as 0, so precision 10 with scale -1 gives decimal(10,0).
            return string.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", typeName, precision, scale > 0 ? scale : 0);
        }

        private static string WithFraction(string typeName, int scale)
        {
            // Scale 0 is written, giving datetime2(0). Only 0 through 7, SQL Server's
            // fractional-second range, are written, so a scale above 7 also gives the bare name.
            return scale >= 0 && scale <= 7 ? string.Format(CultureInfo.InvariantCulture, "{0}({1})", typeName, scale) : typeName;
        }
    }
}
