/*
 * Builds SQL text from a Biml table node: quoted column lists, column-pair lists for joins and
 * assignments, DDL scripts handed off to the lowerers and constraint emitter, and template SELECT,
 * INSERT, UPDATE and DELETE statements. Every column-based method reads
 * tableNode.AllRelationalColumns, so the set and order of columns in the output follow that
 * collection, optionally filtered by a predicate. The short overloads only fill in the Default
 * constants and forward to the full GetColumnList or GetColumnComparisonList overload, so
 * formatting changes belong in those two methods. No state is kept between calls, and each method
 * builds and returns a new string.
 */
using System.Data;
using System.Text;
using Newtonsoft.Json;
using System.Linq;
using System;
using System.Globalization;

namespace Ixvatro.Biml.Extensions.SchemaManagement
{
    using CoreLowerer.TSqlEmitter;
    using CoreLowerer.Capabilities;
    using Languages.Biml.Table;
    using Ixvatro.Utility.Extensions;

    public static class TableExtensions
    {
        /// <summary>
        /// Separator passed to Collapse only by GetColumnList, between items such as [Id] and
        /// [Name].
        /// </summary>
        private const string ColumnSeparator = ", ";

        /// <summary>
        /// Pair separator for the assignment overloads; the full comparison method prefixes it with
        /// "\r\n", so each pair after the first starts a new line with a leading comma.
        /// </summary>
        private const string DefaultColumnSeparator = ",";
        /// <summary>
        /// Pair separator for the comparison overloads; after the "\r\n" prefix, each pair after
        /// the first starts a new line with "AND ".
        /// </summary>
        private const string DefaultColumnPairSeparator = "AND ";
        /// <summary>
        /// The delimiters wrap the alias and the column name separately, as in [l].[Id], not around
        /// the whole dotted name.
        /// </summary>
        private const string DefaultBeginningDelimiter = "[";
        private const string DefaultEndingDelimiter = "]";
        /// <summary>
        /// Default aliases for the two sides of every pair, so callers' SQL must name its tables l
        /// and r unless they pass their own aliases.
        /// </summary>
        private const string DefaultLeftTableAlias = "l";
        private const string DefaultRightTableAlias = "r";
        private const string DefaultOperator = "=";

        #region Columns
        /// <summary>
        /// The overloads down to the full one only supply defaults: a predicate accepting every
        /// column, no alias, and square brackets.
        /// </summary>
        public static string GetColumnList(this AstTableNode tableNode)
        {
            return tableNode.GetColumnList(item => true, null, DefaultBeginningDelimiter, DefaultEndingDelimiter);
        }

        public static string GetColumnList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate)
        {
            return tableNode.GetColumnList(predicate, null, DefaultBeginningDelimiter, DefaultEndingDelimiter);
        }

        public static string GetColumnList(this AstTableNode tableNode, string tableAlias)
        {
            return tableNode.GetColumnList(item => true, tableAlias, DefaultBeginningDelimiter, DefaultEndingDelimiter);
        }

        public static string GetColumnList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string tableAlias)
        {
            return tableNode.GetColumnList(predicate, tableAlias, DefaultBeginningDelimiter, DefaultEndingDelimiter);
        }

        public static string GetColumnList(this AstTableNode tableNode, string tableAlias, string beginningDelimiter, string endingDelimiter)
        {
            return tableNode.GetColumnList(item => true, tableAlias, beginningDelimiter, endingDelimiter);
        }

        /// <summary>
        /// Where runs before formatting, so columns the predicate rejects never reach Collapse and
        /// contribute neither text nor a separator.
        /// </summary>
        public static string GetColumnList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string tableAlias, string beginningDelimiter, string endingDelimiter)
        {
            // A blank alias gives bare quoted names such as [Id]; any other alias gives a prefixed
            // form.
            if (tableAlias.IsNullOrWhiteSpace())
            {
                return tableNode.AllRelationalColumns.Where(predicate).Collapse(item => $"{beginningDelimiter}{item.Name}{endingDelimiter}", ColumnSeparator);
            }
            else
            {
                // Here {0} and {1} are the delimiters, {2} the alias and {3} the column, so alias
                // s and column Id give [s].[Id].
                return tableNode.AllRelationalColumns.Where(predicate).Collapse(item => string.Format(CultureInfo.CurrentCulture, "{0}{2}{1}.{0}{3}{1}", beginningDelimiter, endingDelimiter, tableAlias, item.Name), ColumnSeparator);
            }
        }
        #endregion
       
        #region Assignment
        /// <summary>
        /// The assignment overloads reuse GetColumnComparisonList with "=" and the "," pair
        /// separator, so column A renders as [l].[A] = [r].[A] and later pairs follow "\r\n,", a
        /// shape suited to an UPDATE SET list; all six overloads pass false for null comparison.
        /// </summary>
        public static string GetColumnAssignmentList(this AstTableNode tableNode)
        {
            return tableNode.GetColumnComparisonList(item => true, DefaultOperator, DefaultLeftTableAlias, DefaultRightTableAlias, DefaultColumnSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnAssignmentList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate)
        {
            return tableNode.GetColumnComparisonList(predicate, DefaultOperator, DefaultLeftTableAlias, DefaultRightTableAlias, DefaultColumnSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnAssignmentList(this AstTableNode tableNode, string leftTableAlias, string rightTableAlias)
        {
            return tableNode.GetColumnComparisonList(item => true, "=", leftTableAlias, rightTableAlias, DefaultColumnSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnAssignmentList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string leftTableAlias, string rightTableAlias)
        {
            return tableNode.GetColumnComparisonList(predicate, "=", leftTableAlias, rightTableAlias, DefaultColumnSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnAssignmentList(this AstTableNode tableNode, string leftTableAlias, string rightTableAlias, string beginningDelimiter, string endingDelimiter)
        {
            return tableNode.GetColumnComparisonList(item => true, "=", leftTableAlias, rightTableAlias, DefaultColumnSeparator, beginningDelimiter, endingDelimiter, false);
        }

        public static string GetColumnAssignmentList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string leftTableAlias, string rightTableAlias, string beginningDelimiter, string endingDelimiter)
        {
            return tableNode.GetColumnComparisonList(predicate, "=", leftTableAlias, rightTableAlias, DefaultColumnSeparator, beginningDelimiter, endingDelimiter, false);
        }
        #endregion

        #region Comparison
        /// <summary>
        /// These differ from the assignment overloads only in defaulting the pair separator to "AND
        /// ", which yields predicates such as [l].[A] = [r].[A], with each later pair following
        /// "\r\nAND ".
        /// </summary>
        public static string GetColumnComparisonList(this AstTableNode tableNode)
        {
            return tableNode.GetColumnComparisonList(item => true, DefaultOperator, DefaultLeftTableAlias, DefaultRightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate)
        {
            return tableNode.GetColumnComparisonList(predicate, DefaultOperator, DefaultLeftTableAlias, DefaultRightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, string compareOperator)
        {
            return tableNode.GetColumnComparisonList(item => true, compareOperator, DefaultLeftTableAlias, DefaultRightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string compareOperator)
        {
            return tableNode.GetColumnComparisonList(predicate, compareOperator, DefaultLeftTableAlias, DefaultRightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, string leftTableAlias, string rightTableAlias)
        {
            return tableNode.GetColumnComparisonList(item => true, DefaultOperator, leftTableAlias, rightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string leftTableAlias, string rightTableAlias)
        {
            return tableNode.GetColumnComparisonList(predicate, DefaultOperator, leftTableAlias, rightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, string compareOperator, string leftTableAlias, string rightTableAlias)
        {
            return tableNode.GetColumnComparisonList(item => true, compareOperator, leftTableAlias, rightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string compareOperator, string leftTableAlias, string rightTableAlias)
        {
            return tableNode.GetColumnComparisonList(predicate, compareOperator, leftTableAlias, rightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, string compareOperator, string leftTableAlias, string rightTableAlias, string columnPairSeparator)
        {
            return tableNode.GetColumnComparisonList(item => true, compareOperator, leftTableAlias, rightTableAlias, columnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string compareOperator, string leftTableAlias, string rightTableAlias, string columnPairSeparator)
        {
            return tableNode.GetColumnComparisonList(predicate, compareOperator, leftTableAlias, rightTableAlias, columnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, false);
        }

        public static string GetColumnComparisonList(this AstTableNode tableNode, string compareOperator, string leftTableAlias, string rightTableAlias, string columnPairSeparator, string beginningDelimiter, string endingDelimiter)
        {
            return tableNode.GetColumnComparisonList(item => true, compareOperator, leftTableAlias, rightTableAlias, columnPairSeparator, beginningDelimiter, endingDelimiter, false);
        }

        /// <summary>
        /// This is the only shortened overload that exposes emitNullComparison; it keeps the
        /// default operator, the "AND " separator and the square brackets.
        /// </summary>
        public static string GetColumnComparisonList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string leftTableAlias, string rightTableAlias, bool emitNullComparison)
        {
            return tableNode.GetColumnComparisonList(predicate, DefaultOperator, leftTableAlias, rightTableAlias, DefaultColumnPairSeparator, DefaultBeginningDelimiter, DefaultEndingDelimiter, emitNullComparison);
        }

        /// <summary>
        /// All comparison and assignment overloads end here; the operator, aliases, separator and
        /// delimiters are inserted as given, with no validation or escaping.
        /// </summary>
        public static string GetColumnComparisonList(this AstTableNode tableNode, Func<AstTableColumnBaseNode, bool> predicate, string compareOperator, string leftTableAlias, string rightTableAlias, string columnPairSeparator, string beginningDelimiter, string endingDelimiter, bool emitNullComparison)
        {
            // Each pair is wrapped and ORed with a test that both sides are NULL, because a plain
            // SQL comparison involving NULL is not true. For column A with the defaults this gives
            // ([l].[A] = [r].[A] OR ([l].[A] IS NULL AND [r].[A] IS NULL)).
            if (emitNullComparison == true)
            {
                return tableNode.AllRelationalColumns.Where(predicate).Collapse(item => 
                    string.Format(CultureInfo.CurrentCulture, "({0}{2}{1}.{0}{3}{1} {4} {0}{5}{1}.{0}{3}{1} OR ({0}{2}{1}.{0}{3}{1} IS NULL AND {0}{5}{1}.{0}{3}{1} IS NULL))", 
                        beginningDelimiter, endingDelimiter, leftTableAlias, item.Name, compareOperator, rightTableAlias), 
                    "\r\n" + columnPairSeparator);
            }
            else
            {
                // This uses the same placeholders without the NULL clause, where {4} is the
                // operator and {5} the right alias, so the operator <> gives [l].[A] <> [r].[A].
                return tableNode.AllRelationalColumns.Where(predicate).Collapse(item => 
                    string.Format(CultureInfo.CurrentCulture, "{0}{2}{1}.{0}{3}{1} {4} {0}{5}{1}.{0}{3}{1}", 
                        beginningDelimiter, endingDelimiter, leftTableAlias, item.Name, compareOperator, rightTableAlias), 
                    "\r\n" + columnPairSeparator);
            }
        }
        #endregion

        #region DDL
        /// <summary>
        /// The whole table script comes from TableToPackageLowerer.EmitTableScript, the same call
        /// that GetDropAndCreateDdl makes for a table.
        /// </summary>
        public static string GetTableSql(this AstTableNode tableNode)
        {
            return TableToPackageLowerer.EmitTableScript(tableNode);
        }

        public static string GetDropAndCreateDdl(this AstTableNode tableNode)
        {
            return TableToPackageLowerer.EmitTableScript(tableNode);
        }

        /// <summary>
        /// Database scripts are produced entirely by DatabaseToPackageLowerer.EmitDatabaseScript.
        /// </summary>
        public static string GetDropAndCreateDdl(this AstDatabaseNode databaseNode)
        {
            return DatabaseToPackageLowerer.EmitDatabaseScript(databaseNode);
        }

        /// <summary>
        /// A schema node yields an empty string, and no script is generated for it here.
        /// </summary>
        public static string GetDropAndCreateDdl(this AstSchemaNode schemaNode)
        {
            return string.Empty;
        }

        /// <summary>
        /// Key constraints of any kind derived from AstTableKeyBaseNode are scripted by
        /// ConstraintTSqlEmitter.EmitConstraint.
        /// </summary>
        public static string GetDropAndCreateDdl(this AstTableKeyBaseNode keyNode)
        {
            return ConstraintTSqlEmitter.EmitConstraint(keyNode);
        }

        public static string GetDropAndCreateDdl(this AstTableIndexNode indexNode)
        {
            // The index script needs the schema-qualified name of the nearest enclosing
            // AstTableNode, which FirstParent walks up to find.
            var tableNode = indexNode.FirstParent<AstTableNode>();
            // The SQL Server version given to EmitIndex is fixed at SQLServer2014 rather than
            // taken from the node.
            return ConstraintTSqlEmitter.EmitIndex(Languages.Biml.Platform.SqlServerVersion.SQLServer2014, tableNode.SchemaQualifiedName, indexNode);
        }
        #endregion

        #region Example Queries
        /// <summary>
        /// Puts each column's QualifiedName on its own line after "SELECT ", then a FROM line with
        /// the schema-qualified table name. With no columns the result is "SELECT FROM" followed by
        /// the name on a single line.
        /// </summary>
        public static string GetSelectSql(this AstTableNode tableNode)
        {
            var sb = new StringBuilder();
            sb.Append("SELECT ");

            // The comma goes before every column except the first, so no trailing comma is left
            // before FROM.
            bool isFirst = true;
            foreach (var column in tableNode.AllRelationalColumns)
            {
                if (!isFirst)
                    sb.Append(",");

                isFirst = false;
                sb.AppendLine(column.QualifiedName);
            }

            sb.AppendLine("FROM " + tableNode.SchemaQualifiedName);

            return sb.ToString();
        }

        public static string GetInsertSql(this AstTableNode tableNode)
        {
            var sb = new StringBuilder();
            sb.AppendLine("INSERT INTO " + tableNode.SchemaQualifiedName);

            sb.Append("(");

            // The columns are materialised once, so Count can identify the last column and both
            // loops see the same columns in the same order.
            var columns = tableNode.AllRelationalColumns.ToList();

            for (int i = 0; i < columns.Count; i++)
            {
                if (i != 0) sb.Append(",");

                var column = columns[i];

                // The last column is appended without a line break, so the closing parenthesis
                // stays on its line; the VALUES loop below does the same.
                if (i == columns.Count - 1)
                {
                    sb.Append(column.QualifiedName);
                }
                else
                {
                    sb.AppendLine(column.QualifiedName);
                }
            }

            sb.AppendLine(")");

            sb.AppendLine("VALUES");

            sb.Append("(");

            for (int i = 0; i < columns.Count; i++)
            {
                if (i != 0) sb.Append(",");

                var column = columns[i];
                // Each value is a placeholder in the <name,type,> template form, where the type
                // text comes from TSqlTypeTranslator.Translate, so column Id gives <Id,int,> if
                // the translator returns int.
                var entry = "<" + column.Name + "," + TSqlTypeTranslator.Translate(column) + ",>";

                if (i == columns.Count - 1)
                {
                    sb.Append(entry);
                }
                else
                {
                    sb.AppendLine(entry);
                }
            }

            sb.AppendLine(")");

            return sb.ToString();
        }

        /// <summary>
        /// Writes one "QualifiedName = &lt;Name, type,&gt;" line per column, with a leading comma
        /// on every line after the first, then a WHERE clause holding a placeholder to fill in.
        /// </summary>
        public static string GetUpdateSql(this AstTableNode tableNode)
        {
            var sb = new StringBuilder();
            sb.AppendLine("UPDATE " + tableNode.SchemaQualifiedName);

            sb.Append("SET ");

            bool isFirst = true;

            foreach (var column in tableNode.AllRelationalColumns)
            {
                if (!isFirst)
                    sb.Append(",");

                isFirst = false;
                // InvariantCulture keeps the formatting independent of the machine's locale,
                // unlike the CurrentCulture formatting used by the column-list methods.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = <{1}, {2},>", column.QualifiedName, column.Name, TSqlTypeTranslator.Translate(column));
                sb.AppendLine();
            }

            sb.AppendLine("WHERE " + "<Search Conditions,,>");

            return sb.ToString();
        }

        /// <summary>
        /// Only the table name is taken from the node; the WHERE clause is a placeholder.
        /// </summary>
        public static string GetDeleteSql(this AstTableNode tableNode)
        {
            var sb = new StringBuilder();
            sb.AppendLine("DELETE FROM " + tableNode.SchemaQualifiedName);

            sb.AppendLine("WHERE " + "<Search Conditions,,>");

            return sb.ToString();
        }
        #endregion
    }
}
