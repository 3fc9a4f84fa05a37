using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    /// <summary>
    /// Collects a table's constraints: keys and check constraints go inside the CREATE TABLE
    /// statement, while defaults, foreign keys and indexes are separate statements that follow it.
    /// </summary>
    public class ConstraintTSqlEmitter
    {
        private readonly SqlServerVersion _sqlServerVersion;
        private readonly List<string> _tableConstraints = new List<string>();
        private readonly StringBuilder _defaults = new StringBuilder();
        private readonly StringBuilder _foreignKeys = new StringBuilder();
        private readonly StringBuilder _indexes = new StringBuilder();

        public ConstraintTSqlEmitter(SqlServerVersion sqlServerVersion)
        {
            _sqlServerVersion = sqlServerVersion;
        }

        /// <summary>
        /// The key and check constraint clauses of the CREATE TABLE statement, each on its own
        /// line and led by a comma, so they follow the column definitions.
        /// </summary>
        public string TableConstraints
        {
            get { return string.Concat(_tableConstraints.Select(item => "," + System.Environment.NewLine + "\t" + item)); }
        }

        public string Defaults
        {
            get { return _defaults.ToString(); }
        }

        public string ForeignKeys
        {
            get { return _foreignKeys.ToString(); }
        }

        public string Indexes
        {
            get { return _indexes.ToString(); }
        }

        public void AppendConstraint(AstTableKeyBaseNode key)
        {
            _tableConstraints.Add(EmitKeyClause(key));
        }

        public void AppendCheckConstraint(AstCheckConstraintNode checkConstraint)
        {
            _tableConstraints.Add(EmitColumnCheckConstraint(checkConstraint));
        }

        /// <summary>
        /// Columns without a default add nothing. An unnamed default is named DF_Table_Column.
        /// </summary>
        public void AppendDefaultConstraint(AstTableColumnBaseNode column)
        {
            if (string.IsNullOrWhiteSpace(column.Default))
            {
                return;
            }

            var tableNode = column.FirstParent<AstTableNode>();
            var name = string.IsNullOrWhiteSpace(column.DefaultConstraintName)
                ? string.Format(CultureInfo.InvariantCulture, "DF_{0}_{1}", tableNode.Name, column.Name)
                : column.DefaultConstraintName;

            var template = new CoreLowererTemplatePlatformEmitter("AddDefaultConstraint");
            template.Map("Table", tableNode.SchemaQualifiedName);
            template.Map("Name", name);
            template.Map("Value", column.Default);
            template.Map("Column", column.QualifiedName);
            _defaults.Append(template.Emit());
        }

        public void AppendForeignKeyConstraintsFromReference(AstTableNode tableNode, string foreignKeyName, AstTableNode foreignTable, ForeignKeyConstraintMode foreignKeyConstraintMode, string foreignColumn, string column)
        {
            AppendForeignKeyConstraintsFromReference(tableNode, foreignKeyName, foreignTable, foreignKeyConstraintMode, new[] { foreignColumn }, new[] { column });
        }

        /// <summary>
        /// Modes None and DoNotCreate add no constraint; NoCheck and CreateAndNoCheck create it
        /// WITH NOCHECK, so existing rows are not checked; any other mode creates it WITH CHECK.
        /// The columns pair up with the foreign columns by position.
        /// </summary>
        public void AppendForeignKeyConstraintsFromReference(AstTableNode tableNode, string foreignKeyName, AstTableNode foreignTable, ForeignKeyConstraintMode foreignKeyConstraintMode, IEnumerable<string> foreignColumns, IEnumerable<string> columns)
        {
            string check;
            switch (foreignKeyConstraintMode)
            {
                case ForeignKeyConstraintMode.None:
                case ForeignKeyConstraintMode.DoNotCreate:
                    return;
                case ForeignKeyConstraintMode.NoCheck:
                case ForeignKeyConstraintMode.CreateAndNoCheck:
                    check = "NOCHECK";
                    break;
                default:
                    check = "CHECK";
                    break;
            }

            var template = new CoreLowererTemplatePlatformEmitter("AddForeignKey");
            template.Map("Table", tableNode.SchemaQualifiedName);
            template.Map("Check", check);
            template.Map("Name", foreignKeyName);
            template.Map("Columns", string.Join(",", columns.ToArray()));
            template.Map("ForeignTable", foreignTable.SchemaQualifiedName);
            template.Map("ForeignColumns", string.Join(",", foreignColumns.ToArray()));
            _foreignKeys.Append(template.Emit());
        }

        public void AppendIndex(string tableName, AstTableIndexNode index)
        {
            _indexes.Append(EmitIndex(_sqlServerVersion, tableName, index));
        }

        /// <summary>
        /// The clause for a column's own check constraint; none gives an empty string.
        /// </summary>
        public static string EmitColumnCheckConstraint(AstCheckConstraintNode checkConstraint)
        {
            if (checkConstraint == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(checkConstraint.Name))
            {
                return string.Format(CultureInfo.InvariantCulture, "CHECK ({0})", checkConstraint.Expression);
            }

            return string.Format(CultureInfo.InvariantCulture, "CONSTRAINT [{0}] CHECK ({1})", checkConstraint.Name, checkConstraint.Expression);
        }

        /// <summary>
        /// The ALTER TABLE statement that adds the key to the table that holds it.
        /// </summary>
        public static string EmitConstraint(AstTableKeyBaseNode key)
        {
            var template = new CoreLowererTemplatePlatformEmitter("AddConstraint");
            template.Map("Table", key.FirstParent<AstTableNode>().SchemaQualifiedName);
            template.Map("Constraint", EmitKeyClause(key));
            return template.Emit();
        }

        /// <summary>
        /// Index filters exist from SQL Server 2008 on, so earlier versions get none. A fill factor
        /// of 0 leaves the server default.
        /// </summary>
        public static string EmitIndex(SqlServerVersion sqlServerVersion, string tableName, AstTableIndexNode index)
        {
            var template = new CoreLowererTemplatePlatformEmitter("CreateIndex");
            template.Map("Unique", index.Unique ? "UNIQUE " : string.Empty);
            template.Map("Clustered", index.Clustered ? "CLUSTERED" : "NONCLUSTERED");
            template.Map("Name", index.Name);
            template.Map("Table", tableName);
            template.Map("Columns", string.Join("," + System.Environment.NewLine, index.Columns.Select(item => "\t" + item.Column.QualifiedName + (item.SortOrder == SortOrder.Desc ? " DESC" : " ASC")).ToArray()));

            if (index.Includes.Count > 0)
            {
                template.Map("Includes", string.Format(CultureInfo.InvariantCulture, " INCLUDE ({0})", string.Join(",", index.Includes.Select(item => item.Column.QualifiedName).ToArray())));
            }

            if (!string.IsNullOrWhiteSpace(index.FilterPredicate) && sqlServerVersion >= SqlServerVersion.Sql2008)
            {
                template.Map("Filter", " WHERE " + index.FilterPredicate);
            }

            var options = new List<string>();
            if (index.FillFactor > 0)
            {
                options.Add(string.Format(CultureInfo.InvariantCulture, "FILLFACTOR = {0}", index.FillFactor));
            }

            if (index.IgnoreDupKey)
            {
                options.Add("IGNORE_DUP_KEY = ON");
            }

            if (options.Count > 0)
            {
                template.Map("Options", string.Format(CultureInfo.InvariantCulture, " WITH ({0})", string.Join(", ", options.ToArray())));
            }

            return template.Emit();
        }

        /// <summary>
        /// A unique key gives UNIQUE; primary and identity keys give PRIMARY KEY.
        /// </summary>
        private static string EmitKeyClause(AstTableKeyBaseNode key)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "CONSTRAINT [{0}] {1} {2} ({3})",
                key.Name,
                key is AstTableUniqueKeyNode ? "UNIQUE" : "PRIMARY KEY",
                key.Clustered ? "CLUSTERED" : "NONCLUSTERED",
                string.Join(",", key.Columns.Select(item => item.Column.QualifiedName + " ASC").ToArray()));
        }
    }
}
