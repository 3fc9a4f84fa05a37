using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    /// <summary>
    /// Collects the column definitions of a CREATE TABLE statement in the order they are added.
    /// </summary>
    public class ColumnsTSqlEmitter
    {
        private readonly List<string> _columns = new List<string>();

        /// <summary>
        /// A computed column is written as "[Name] AS computed" (its expression may carry
        /// PERSISTED and its own nullability); any other column gets its type, the identity
        /// clause when isIdentity is set, and NULL or NOT NULL. A non-empty check constraint
        /// follows the definition.
        /// </summary>
        public void AddColumn(string name, string dataType, bool isIdentity, int identitySeed, int identityIncrement, bool isNullable, bool isComputed, string computed, string checkConstraint)
        {
            var column = new StringBuilder();
            column.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", name);

            if (isComputed)
            {
                column.Append(" AS ").Append(computed);
            }
            else
            {
                column.Append(" ").Append(dataType);
                if (isIdentity)
                {
                    column.AppendFormat(CultureInfo.InvariantCulture, " IDENTITY({0},{1})", identitySeed, identityIncrement);
                }

                column.Append(isNullable ? " NULL" : " NOT NULL");
            }

            if (!string.IsNullOrEmpty(checkConstraint))
            {
                column.Append(" ").Append(checkConstraint);
            }

            _columns.Add(column.ToString());
        }

        /// <summary>
        /// One definition per line, each indented by a tab and followed by a comma except the last.
        /// </summary>
        public string Emit()
        {
            var builder = new StringBuilder();
            for (int i = 0; i < _columns.Count; i++)
            {
                builder.Append("\t").Append(_columns[i]);
                if (i < _columns.Count - 1)
                {
                    builder.AppendLine(",");
                }
            }

            return builder.ToString();
        }
    }
}
