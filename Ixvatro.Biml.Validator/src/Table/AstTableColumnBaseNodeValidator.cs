/*
 * Checks the column definitions of one table node and reports each problem as an error or warning
 * through the ValidationReporter it is given. Validate is the entry point: it runs the per-column
 * checks on every relational column, gathers multi-column table references by group name and
 * checks each group once all columns are seen, then checks named-calculation columns. The checks
 * on a column's Default text go through three public helpers: ValidateColumnValue,
 * ValidateColumnLength(string, ...) and ValidateEscapedQuotes. All three skip any value containing
 * '(' or '@'. No state is kept between calls; the only shared data is the group dictionary local
 * to Validate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Biml.Validator.Validators.Table
{
    /// <summary>
    /// Stateless holder of validation routines; every member is static and works only on the nodes
    /// and reporter passed in.
    /// </summary>
    internal static class AstTableColumnBaseNodeValidator
    {
        /// <summary>
        /// Reports findings only; nothing here changes the table or its columns. One column can
        /// produce several reports, because each check below reports on its own and none stops the
        /// others.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstTableNode astTableNode)
        {
            // Maps a group name to its member columns so each group can be checked as a whole
            // after the column loop has seen every member.
            var multiResults = new Dictionary<string, List<AstMultipleColumnTableReferenceNode>>();

            foreach (var columnBase in astTableNode.AllRelationalColumns)
            {
                // Runs before the IsComputed skip, so computed columns still get the check for a
                // Computed expression placed on a column kind that ignores it.
                ValidateColumnComputed(validationReporter, columnBase);

                // If this is a calculated column, none of the following work makes sense
                if (columnBase.IsComputed)
                {
                    continue;
                }

                // The checks below read only the column and, for references, the referenced table,
                // so their order only affects the order of the reports.
                ValidateReferenceColumnKey(validationReporter, astTableNode, columnBase);
                ValidateColumnLength(validationReporter, columnBase);
                ValidateColumnPrecision(validationReporter, columnBase);
                ValidateColumnScale(validationReporter, columnBase);
                ValidateColumnDefault(validationReporter, columnBase);
                ValidateColumnNullable(validationReporter, columnBase);
                // Columns that are not multi-column references, or whose group name is null, are
                // never grouped and so never get the group check.
                AstMultipleColumnTableReferenceNode multiColumnReference = columnBase as AstMultipleColumnTableReferenceNode;
                if (multiColumnReference != null && multiColumnReference.MultipleColumnTableReferenceGroupName != null)
                {
                    string groupName = multiColumnReference.MultipleColumnTableReferenceGroupName;
                    if (!multiResults.ContainsKey(groupName))
                    {
                        multiResults.Add(groupName, new List<AstMultipleColumnTableReferenceNode>());
                    }
                    multiResults[groupName].Add(multiColumnReference);
                }
            }

            //Check all the multi column table references
            foreach (string groupName in multiResults.Keys)
            {
                // Runs once per group with all of its members, so a column that disagrees with its
                // group is judged against the whole group and not only against earlier columns.
                ValidateMultipleColumnTableReference(groupName, multiResults[groupName], validationReporter);
            }

            // Draws from AllMergedColumns, not AllRelationalColumns, and keeps only
            // AstTableColumnNode items whose IsSsasNamedCalculation compares equal to true.
            foreach (AstTableColumnNode item in astTableNode.AllMergedColumns.OfType<AstTableColumnNode>()
                        .Where(i => i.IsSsasNamedCalculation == true))
            {
                ValidateNamedCalculationColumn(validationReporter, item);
            }

        }

        /// <summary>
        /// A table in SSAS can contain a special column that acts as a mini-computed column with its own computed expression
        /// </summary>
        /// <param name="validationReporter"></param>
        /// <param name="namedCalculationColumn"></param>
        private static void ValidateNamedCalculationColumn(ValidationReporter validationReporter, AstTableColumnNode namedCalculationColumn)
        {
            // A null or empty Computed both count as missing; any non-empty text passes, and the
            // expression itself is not checked.
            if (string.IsNullOrEmpty(namedCalculationColumn.Computed))
            {
                validationReporter.Report(namedCalculationColumn, "Computed", Severity.Error, ValidationCode.SsasInvalidNamedCalculation, //There should be no validation code for this error, but must specify something here
                   "The column has IsSsasNamedCalculation=true, but the Computed expression has not been supplied",
                   "Supply a Computed expression or set IsSsasNamedCalculation to false");
            }
        }

        /// <summary>
        /// Acts only on single-column table references; any other column kind passes through with
        /// no report.
        /// </summary>
        public static void ValidateReferenceColumnKey(ValidationReporter validationReporter, AstTableNode astTableNode, AstTableColumnBaseNode columnBase)
        {
            AstTableColumnTableReferenceNode tableReferenceColumnBase = columnBase as AstTableColumnTableReferenceNode;

            if (tableReferenceColumnBase != null)
            {
                ValidateSingleColumnTableReference(astTableNode, tableReferenceColumnBase.Table, validationReporter);
            }
        }

        private static void ValidateSingleColumnTableReference(AstTableNode table, AstTableNode refTable, ValidationReporter validationReporter)
        {
            // A missing referenced table and a table with no PreferredKey are treated alike and
            // both lead to the first error below.
            AstTableKeyBaseNode refKey = refTable == null ? null : refTable.PreferredKey;

            if (refKey == null)
            {
                // When the referenced table is null, its name in the message becomes an empty
                // string.
                string message = string.Format(CultureInfo.CurrentCulture, "Table {0} lacks a primary, identity, or unique key.  Cannot create a foreign key reference from table {1}.", refTable == null ? string.Empty : refTable.Name, table.Name);
                // The error is filed against the referencing table's Keys property, not against
                // the reference column, so several bad references on one table give several
                // reports on the same table.
                validationReporter.Report(table, "Keys", Severity.Error, ValidationCode.BT44_ForeignKeyMissingUnique,
                                        message, "Create the appropriate key");
            }
            else if(refKey.Columns.Count > 1)
            {
                // Only a key of more than one column is rejected here; such a key has to be
                // reached through a multi-column reference group instead.
                string message = string.Format(CultureInfo.CurrentCulture, "The preferred key of table {0} must contain exactly 1 column in order to create a table reference from table {1}.", refTable.Name, table.Name);
                validationReporter.Report(table, "Keys", Severity.Error, ValidationCode.BT44_ForeignKeyMissingUnique,
                                        message, "Change the number of columns in the key or use a Multiple Column Table Reference.");
            }
        }

        /// <summary>
        /// Checks two things for one group: that all foreign columns come from one table, and,
        /// unless constraints are disabled, that the foreign table has a key covering exactly these
        /// columns.
        /// </summary>
        private static void ValidateMultipleColumnTableReference(string groupName, List<AstMultipleColumnTableReferenceNode> multiColumnReferences, ValidationReporter validationReporter)
        {
            // Holds the parent table of the first member whose ForeignColumn is set; members with
            // no ForeignColumn are skipped and do not set it.
            AstTableNode foreignTable = null;
            bool firstItem = true;
            foreach (AstMultipleColumnTableReferenceNode multiColumnReference in multiColumnReferences)
            {
                if (multiColumnReference.ForeignColumn != null)
                {
                    // ParentItem is read with 'as', so a foreign column whose parent is not a
                    // table gives null, and that null is then compared like any other table.
                    AstTableNode tableNode = multiColumnReference.ForeignColumn.ParentItem as AstTableNode;
                    // The first member with a foreign column sets the table that every later
                    // member is compared against.
                    if (firstItem)
                    {
                        foreignTable = tableNode;
                        firstItem = false;
                    }
                    //if this is not the first, compare it to the previous
                    else if (foreignTable != tableNode)
                    {
                        string message = string.Format(CultureInfo.InvariantCulture, "All columns in the MultipleColumnTableReferenceGroup {0} must come from a single table.", groupName);
                        validationReporter.Report(multiColumnReference, "Columns", Severity.Error, ValidationCode.MultipleColumnTableReferenceForeignColumnsMustComeFromOneTable, message, "Modify the columns so they source from a single table.");
                        // Stops at the first mismatch, so a group gets at most one such report.
                        // foreignTable still holds the first table, so the key search below still
                        // runs against it.
                        break;
                    }

                }
            }
            // Skipped when no member had a foreign column, or when the first one's parent was not
            // a table.
            if (foreignTable != null)
            {
                // Only the first member's ForeignKeyConstraintMode decides whether the key search
                // runs for the whole group.
                if (multiColumnReferences.Count > 0 && multiColumnReferences[0].ForeignKeyConstraintMode != ForeignKeyConstraintMode.Disabled)
                {
                    // Keeps keys whose column count equals the group size, then intersects each
                    // key's columns with the group's foreign columns. A match needs the
                    // intersection size to equal the group size. Example: a group of 2 pointing at
                    // A and B; key (A, B) intersects to 2 and matches, while key (A, C) gives 1.
                    // Intersect removes duplicates, and the group size includes members whose
                    // ForeignColumn is null.
                    if(!foreignTable.Keys.Where(constraint => ((AstTableKeyBaseNode)constraint).Columns.Count == multiColumnReferences.Count)
                        .Select(constraint => constraint.Columns.Select((arg) => ((AstTableColumnReferenceNode)arg).Column).Intersect(multiColumnReferences.Select(arg => arg.ForeignColumn)).Count())
                        .Any(intersection => intersection == multiColumnReferences.Count))
                    {
                        // A warning, not an error, filed once on the group's first member.
                        validationReporter.Report(multiColumnReferences[0],
                                                    "Columns",
                                                    Severity.Warning,
                                                    ValidationCode.KeyNotFoundInForeignTable,
                                                    "EnforceForeignKeyConstraint is set to true but could not find a matching Key for this constraint in foreign table " + foreignTable.Name,
                                                    "Validate that the columns in this foreign key are also a Unique or Primary Key in the foreign table or set EnforceForeignKeyConstraint to false.");
                    }
                }
            }
        }

        /// <summary>
        /// Validates a column's Length setting against its DbType.
        /// </summary>
        private static void ValidateColumnLength(ValidationReporter validationReporter, AstTableColumnBaseNode astColumnNode)
        {
            // For the four string types a Length of -1 means MAX and any positive Length is
            // accepted.
            if (astColumnNode.DataType == DbType.String || astColumnNode.DataType == DbType.StringFixedLength || astColumnNode.DataType == DbType.AnsiStringFixedLength || astColumnNode.DataType == DbType.AnsiString)
            {
                // Rejects 0 and anything below -1. For example, -1 and 50 pass, while 0 and -5
                // fail.
                if (astColumnNode.Length == 0 || astColumnNode.Length < -1)
                {
                    validationReporter.Report(astColumnNode, "Length", Severity.Error, ValidationCode.StringTypeMustHaveLength,
                        "Column of string type must specify positive Length or -1 to represent the MAX value.",
                        "Supply a positive Length, -1, or consider a different data type");
                }
            }

            // Binary follows the same Length rule as the string types.
            if (astColumnNode.DataType == DbType.Binary)
            {
                if (astColumnNode.Length == 0 || astColumnNode.Length < -1)
                {
                    validationReporter.Report(astColumnNode, "Length", Severity.Error, ValidationCode.BinaryTypeMustHaveLength,
                        "Column of binary type must specify positive Length or -1 to represent the MAX value.",
                        "Supply a positive Length, -1, or consider a different data type");
                }
            }
            
            // Every type other than the string types, Binary and Object gets a warning for any
            // nonzero Length, such as an Int32 column with Length 50. Object is exempt, so it can
            // carry any Length.
            if (astColumnNode.DataType != DbType.String && astColumnNode.DataType != DbType.StringFixedLength && astColumnNode.DataType != DbType.AnsiStringFixedLength && astColumnNode.DataType != DbType.AnsiString && astColumnNode.DataType != DbType.Binary && astColumnNode.DataType != DbType.Object && astColumnNode.Length != 0)
            {
                validationReporter.Report(astColumnNode, "Length", Severity.Warning, ValidationCode.LengthOnlyApplyToStringsAndBinary,
                    "Specified Length will be ignored",
                    "Length should be left as default value (0) for types other than string and binary");
            }
        }

        /// <summary>
        /// Picks the allowed precision range and the type's default for each DbType, and passes
        /// them to ValidateColumnPrecisionRange.
        /// </summary>
        private static void ValidateColumnPrecision(ValidationReporter validationReporter, AstTableColumnBaseNode astColumnNode)
        {
            switch (astColumnNode.DataType)
            {
                case DbType.Decimal:
                    // Decimal allows 1 to 38 with default 18, so precision 40 or 0 gets a warning
                    // and 18 does not.
                    ValidateColumnPrecisionRange(validationReporter, astColumnNode, 1, 38, 18);
                    break;
                case DbType.Double:
                    ValidateColumnPrecisionRange(validationReporter, astColumnNode, 1, 53, 53);
                    break;
                case DbType.Single:
                    ValidateColumnPrecisionRange(validationReporter, astColumnNode, 1, 24, 24);
                    break;
                case DbType.Time:
                    // Time, DateTime2 and DateTimeOffset share a range of 0 to 7 with default 7.
                    ValidateColumnPrecisionRange(validationReporter, astColumnNode, 0, 7, 7);
                    break;
                case DbType.DateTime2:
                    ValidateColumnPrecisionRange(validationReporter, astColumnNode, 0, 7, 7);
                    break;
                case DbType.DateTimeOffset:
                    ValidateColumnPrecisionRange(validationReporter, astColumnNode, 0, 7, 7);
                    break;
                default:
                    // Other types accept only 0 or the unset value -1. Since -1 returns early in
                    // the range check, a Precision of 5 on an Int32 column gets a warning.
                    ValidateColumnPrecisionRange(validationReporter, astColumnNode, 0, 0, -1);
                    break;
            }
        }

        /// <summary>
        /// Reports as a warning only, because the message says the precision falls back to
        /// precisionDefault instead of failing.
        /// </summary>
        private static void ValidateColumnPrecisionRange(ValidationReporter validationReporter, AstTableColumnBaseNode astColumnNode, int lowerBound, int upperBound, int precisionDefault)
        {
            // -1 means no precision was given, so there is nothing to check.
            if (astColumnNode.Precision == -1)
                return;

            // A value equal to the type default is accepted even if outside the range. For
            // example, Double with 60: 60 is not 53 and is above 53, so it gets a warning.
            if (astColumnNode.Precision != precisionDefault && (astColumnNode.Precision < lowerBound || astColumnNode.Precision > upperBound))
            {
                string message = string.Format(CultureInfo.InvariantCulture, "Column {0} of type {1}, precision {2} must specify a precision ranging from {3} <= p <= {4}, Precision will be set to the type default of {5}", astColumnNode.Name, astColumnNode.DataType, astColumnNode.Precision, lowerBound, upperBound, precisionDefault);
                validationReporter.Report(astColumnNode, "Precision", Severity.Warning, ValidationCode.ColumnMustHaveAppropriatePrecision,
                    message,
                    "Supply a precision within range or consider a different data type");
            }
        }

        /// <summary>
        /// Checks Scale for the types that use it, and warns on the types that ignore it.
        /// </summary>
        private static void ValidateColumnScale(ValidationReporter validationReporter, AstTableColumnBaseNode astColumnNode)
        {
            // -1 is the unset value, so no check is needed.
            if (astColumnNode.Scale == -1)
                return;

            if (astColumnNode.DataType == DbType.Decimal)
            {
                // Compares against Precision as stored on the column, not the type default from
                // ValidateColumnPrecision. With Precision 10, a Scale of 2 passes and 12 fails.
                if (astColumnNode.Scale < 0 || astColumnNode.Scale > astColumnNode.Precision)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, "Column {0} of decimal(precision={1},scale={2}) type must specify a scale ranging from 0 <= scale <= precision.", astColumnNode.Name, astColumnNode.Precision, astColumnNode.Scale);
                    validationReporter.Report(astColumnNode, "Scale", Severity.Error, ValidationCode.ColumnMustHaveAppropriateScale,
                        message,
                        "Supply a correct scale or consider a different data type");
                }
            }

            // Object, Time, DateTime2 and DateTimeOffset are exempt from this warning along with
            // Decimal, but only Decimal gets the range check above.
            if (astColumnNode.DataType != DbType.Decimal &&
                astColumnNode.DataType != DbType.Object &&
                astColumnNode.DataType != DbType.Time &&
                astColumnNode.DataType != DbType.DateTime2 &&
                astColumnNode.DataType != DbType.DateTimeOffset &&
                astColumnNode.Scale != -1)
            {
                validationReporter.Report(astColumnNode, "Scale", Severity.Warning, ValidationCode.ScaleOnlyApplyToDecimal,
                    "Specified Scale will be ignored",
                    "Scale should be left as default value (-1) for types other than Decimal, Time, DateTime2, and DateTimeOffset");
            }
        }

        /// <summary>
        /// Only runs when Default is non-empty. It then runs up to three checks on the value, type,
        /// length and delimiter escaping, and each can report its own error.
        /// </summary>
        private static void ValidateColumnDefault(ValidationReporter validationReporter, AstTableColumnBaseNode astColumnNode)
        {
            if (!String.IsNullOrEmpty(astColumnNode.Default))
            {
                string columnDefaultEmptyMessage = "Specified Default value will be ignored";
                // A hashed key column or a column with a Computed expression gets a warning, but
                // the value is still checked against its type below.
                if (astColumnNode is AstTableHashedKeyColumnNode)
                {
                    validationReporter.Report(astColumnNode, "Default", Severity.Warning, ValidationCode.DefaultValueOnlyApplyOnNormalColumns,
                                                columnDefaultEmptyMessage,
                                                "Do not supply a Default value for Hashed Key Column");
                }
                else if (!String.IsNullOrEmpty(astColumnNode.Computed))
                {
                    validationReporter.Report(astColumnNode, "Default", Severity.Warning, ValidationCode.DefaultValueOnlyApplyOnNormalColumns,
                                                columnDefaultEmptyMessage,
                                                "Do not supply a Default value for Computed Column");
                }

                // Uses ReferencedDataType and ReferencedLength, not DataType and Length, for the
                // type, length and escaping checks.
                string columnDefaultInvalidTypeMessage = string.Format(CultureInfo.CurrentCulture, "Specified Default value does not match type at column {0}", astColumnNode.Name);
                string columnDefaultInvalidTypeRecommendedFix = string.Format(CultureInfo.CurrentCulture, "Supply a value of the {0} type", astColumnNode.ReferencedDataType);
                bool invalidLeadingWhiteSpace;
                // The out flag tells a misplaced leading space apart from a plain type mismatch,
                // so the error message can name the leading space.
                if (!ValidateColumnValue(astColumnNode.Default, astColumnNode.ReferencedDataType, astColumnNode.IsNullable, out invalidLeadingWhiteSpace))
                {
                    // Example: " 'abc'" on an AnsiString column fails the quote check, but the
                    // trimmed text is quoted, so the message names the leading whitespace instead
                    // of a type mismatch.
                    if (invalidLeadingWhiteSpace)
                    {
                        columnDefaultInvalidTypeMessage = string.Format(CultureInfo.CurrentCulture, "Specified value has leading whitespace at column {0}", astColumnNode.Name);
                        columnDefaultInvalidTypeRecommendedFix = string.Format(CultureInfo.CurrentCulture, "Remove the value's leading whitespace.");
                    }

                    validationReporter.Report(astColumnNode, "Default", Severity.Error, ValidationCode.ColumnValueTypeMismatch,
                                                columnDefaultInvalidTypeMessage,
                                                columnDefaultInvalidTypeRecommendedFix);
                }

                // A length of -1 in the suggested fix stands for an unlimited column, which
                // ValidateColumnLength accepts for any value length.
                string columnDefaultInvalidLengthMessage = string.Format(CultureInfo.CurrentCulture, "Specified Default value exceeds the length of the column type at column {0}", astColumnNode.Name);
                string columnDefaultInvalidLengthRecommendedFix = string.Format(CultureInfo.CurrentCulture, "Supply a value with a length of {0} characters or less.", astColumnNode.ReferencedLength);
                // Resolves to the string-based ValidateColumnLength overload, not the node-based
                // one above.
                if (!ValidateColumnLength(astColumnNode.Default, astColumnNode.ReferencedDataType, astColumnNode.ReferencedLength))
                {
                    validationReporter.Report(astColumnNode, "Default", Severity.Error, ValidationCode.ColumnValueTypeMismatch,
                                                columnDefaultInvalidLengthMessage,
                                                columnDefaultInvalidLengthRecommendedFix);
                }

                string columnDefaultInvalidEscapedQuotesMessage = string.Format(CultureInfo.CurrentCulture, "Specified Default value contains unescaped delimiters at column {0}", astColumnNode.Name);
                string columnDefaultInvalidEscapedQuotesRecommendedFix = string.Format(CultureInfo.CurrentCulture, "Supply a value with any embedded delimiters escaped properly.");
                // The flag is overwritten by this call. When the value is a quoted literal with
                // leading whitespace, stripping of the quotes fails and the quote count is wrong;
                // the quote error is then held back, and for string types the leading space is
                // reported by the type check above.
                if (!ValidateEscapedQuotes(astColumnNode.Default, astColumnNode.ReferencedDataType, out invalidLeadingWhiteSpace) && !invalidLeadingWhiteSpace)
                {
                    validationReporter.Report(astColumnNode, "Default", Severity.Error, ValidationCode.ColumnValueTypeMismatch,
                                                columnDefaultInvalidEscapedQuotesMessage,
                                                columnDefaultInvalidEscapedQuotesRecommendedFix);
                }
            }
        }

        /// <summary>
        /// Warns when a Computed expression is set on a hashed key column or a single-column table
        /// reference, since those kinds ignore it.
        /// </summary>
        private static void ValidateColumnComputed(ValidationReporter validationReporter, AstTableColumnBaseNode astColumnNode)
        {
            if (!String.IsNullOrEmpty(astColumnNode.Computed))
            {
                if (astColumnNode is AstTableHashedKeyColumnNode)
                {
                    validationReporter.Report(astColumnNode, "Default", Severity.Warning, ValidationCode.ComputedOnlyApplyOnNormalColumns,
                                                "Specified Computed expression will be ignored",
                                                "Do not supply a Computed expression for Hashed Key Column");
                }
                else if (astColumnNode is AstTableColumnTableReferenceNode)
                {
                    validationReporter.Report(astColumnNode, "Default", Severity.Warning, ValidationCode.ComputedOnlyApplyOnNormalColumns,
                                                "Specified Computed expression will be ignored",
                                                "Do not supply a Computed expression for Table Reference Column");
                }
            }
        }

        /// <summary>
        /// A hashed key column that allows nulls is an error, not a warning.
        /// </summary>
        private static void ValidateColumnNullable(ValidationReporter validationReporter, AstTableColumnBaseNode astColumnNode)
        {
            if (astColumnNode.IsNullable)
            {
                if (astColumnNode is AstTableHashedKeyColumnNode)
                {
                    validationReporter.Report(astColumnNode, "IsNullable", Severity.Error, ValidationCode.HashedKeyColumnMustNotBeNullable,
                        "Hashed Key Column cannot be nullable",
                        "Specify IsNullable = False");
                }
            }
        }

        /// <summary>
        /// True when either end of the value is a single quote; the date checks use it.
        /// </summary>
        private static bool CheckStringOr(string columnValue)
        {
            return columnValue.StartsWith(@"'", StringComparison.CurrentCulture) || columnValue.EndsWith(@"'", StringComparison.CurrentCulture);
        }

        /// <summary>
        /// True only when both ends are single quotes. A lone "'" also counts, because it both
        /// starts and ends with one.
        /// </summary>
        private static bool CheckStringAnd(string columnValue)
        {
            return columnValue.StartsWith(@"'", StringComparison.CurrentCultureIgnoreCase) && columnValue.EndsWith(@"'", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Accepts the N' prefix as well as a bare quote as the opening delimiter; because the
        /// comparison ignores case, n' is accepted too.
        /// </summary>
        private static bool CheckUnicodeString(string columnValue)
        {
            return (columnValue.StartsWith(@"'", StringComparison.CurrentCultureIgnoreCase) || columnValue.StartsWith(@"N'", StringComparison.CurrentCultureIgnoreCase)) && columnValue.EndsWith(@"'", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns true without checking for values containing '(' or '@', for NULL on a nullable
        /// column, for DEFAULT, and for types with no case below. Parse failures raised as
        /// FormatException, SqlTypeException or OverflowException become false. columnValue must
        /// not be null, because Contains is called on it.
        /// </summary>
        public static bool ValidateColumnValue(string columnValue, DbType columnType, bool nullable, out bool invalidLeadingWhiteSpace)
        {
            // Starts as true, so any path that checks nothing counts as a valid value.
            bool result = true;
            invalidLeadingWhiteSpace = false;
            try
            {
                // Skipping here means expressions and variables always pass, whatever the column
                // type.
                if (!columnValue.Contains(@"(")  // Do not check if the value contains a function or an expression
                    && !columnValue.Contains(@"@")) // Do not check if the value contains a variable
                {
                    // On a column that does not allow nulls, NULL falls through and is checked
                    // like any other value, so an Int32 column rejects it.
                    if (!nullable || !columnValue.Equals(@"NULL", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!columnValue.Equals(@"DEFAULT", StringComparison.OrdinalIgnoreCase))
                        {
                            int intOut;
                            decimal decimalOut;
                            double doubleOut;
                            long longOut;
                            switch (columnType)
                            {
                                case DbType.Boolean:
                                    // Only the exact text 0 or 1 passes; true, 'true' and " 1" all
                                    // fail.
                                    result = (columnValue == @"0") || (columnValue == @"1");
                                    break;
                                case DbType.Date:
                                {
                                    // A date literal needs a quote at either end, unless it is
                                    // CURRENT_TIMESTAMP, which is checked next.
                                    result = CheckStringOr(columnValue);

                                    // CURRENT_TIMESTAMP in any case and with surrounding
                                    // whitespace passes even though it has no quotes.
                                    if (columnValue.Trim().Equals(@"CURRENT_TIMESTAMP", StringComparison.OrdinalIgnoreCase))
                                    {
                                        result = true;
                                        break;
                                    }

                                    if (result)
                                    {
                                        // Drops the first and last character as the quotes and
                                        // parses the rest. Only its exception counts: a bad date
                                        // throws, and the catches below turn that into false.
                                        SqlDateTime.Parse(columnValue.Substring(1, columnValue.Length - 2));
                                    }
                                    else
                                    {
                                        // result stays false here; the flag only records that the
                                        // value would have passed if its leading whitespace were
                                        // removed.
                                        string trimmedInput = columnValue.TrimStart();

                                        invalidLeadingWhiteSpace = trimmedInput.Length < columnValue.Length && CheckStringOr(trimmedInput);
                                    }

                                    break;
                                }
                                case DbType.DateTime:
                                {
                                    result = CheckStringOr(columnValue);

                                    if (columnValue.Trim().Equals(@"CURRENT_TIMESTAMP", StringComparison.OrdinalIgnoreCase))
                                    {
                                        result = true;
                                        break;
                                    }

                                    if (result)
                                    {
                                        // Tries the DataTypeConversion helper on the full quoted
                                        // value first; the SqlDateTime parse below runs only when
                                        // that gives no value.
                                        DateTime? isDate = DataTypeConversion.ConvertExcelDateToDateTime(columnValue, true);

                                        if (!isDate.HasValue)
                                        {
                                            SqlDateTime.Parse(columnValue.Substring(1, columnValue.Length - 2));
                                        }
                                    }
                                    else
                                    {
                                        string trimmedInput = columnValue.TrimStart();

                                        invalidLeadingWhiteSpace = trimmedInput.Length < columnValue.Length && CheckStringOr(trimmedInput);
                                    }

                                    break;
                                }
                                case DbType.Decimal:
                                    // The parse uses the current culture, so which decimal
                                    // separator is accepted depends on the machine running the
                                    // check.
                                    result = decimal.TryParse(columnValue, out decimalOut);
                                    break;
                                case DbType.Double:
                                    result = double.TryParse(columnValue, out doubleOut);
                                    break;
                                case DbType.Int32:
                                    result = int.TryParse(columnValue, out intOut);
                                    break;
                                case DbType.Int64:
                                    // Bad input here raises an exception instead of returning
                                    // false. The catches below turn FormatException and
                                    // OverflowException into false.
                                    SqlInt64.Parse(columnValue);
                                    break;
                                case DbType.AnsiStringFixedLength:
                                case DbType.AnsiString:
                                {
                                    // Both ends must be bare single quotes, so N'abc' fails for
                                    // the ANSI types even though the string types accept it.
                                    result = CheckStringAnd(columnValue);

                                    if (!result)
                                    {
                                        string trimmedInput = columnValue.TrimStart();

                                        invalidLeadingWhiteSpace = trimmedInput.Length < columnValue.Length && CheckStringAnd(trimmedInput);
                                    }

                                    break;
                                }
                                case DbType.Time:
                                    // The pattern needs a quoted h:m:s time, an optional fraction
                                    // of up to 7 digits, then a space and AM or PM. For example,
                                    // '9:05:00 PM' and '9:05:00.5 PM' pass, while '21:05:00'
                                    // fails. The match is not anchored, so extra text around a
                                    // valid time still passes.
                                    result = Regex.IsMatch(columnValue, "'[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}(\\.[0-9]{1,7} | )(AM|PM)'");
                                    
                                    break;
                                case DbType.UInt32:
                                    // Parsed as int, so the accepted range is 0 to int.MaxValue;
                                    // -1 fails.
                                    result = (int.TryParse(columnValue, out intOut)) && (intOut >= 0);
                                    break;
                                case DbType.UInt64:
                                    // Parsed as long, so the accepted range is 0 to long.MaxValue.
                                    result = (long.TryParse(columnValue, out longOut)) && (longOut >= 0);
                                    break;
                                case DbType.String:
                                case DbType.StringFixedLength:
                                {
                                    // Accepts 'abc' and N'abc'; the same leading-whitespace test
                                    // is then applied to the trimmed text.
                                    result = CheckUnicodeString(columnValue);

                                    if (!result)
                                    {
                                        string trimmedInput = columnValue.TrimStart();

                                        invalidLeadingWhiteSpace = trimmedInput.Length < columnValue.Length && CheckUnicodeString(trimmedInput);
                                    }

                                    break;
                                }
                                default:
                                    // Types with no case here, Binary for example, are not checked
                                    // and keep the initial true.
                                    break;
                            }
                        }
                    }
                }
            }
            catch (FormatException)
            {
                // Only these three exception types become false; any other exception leaves the
                // method.
                result = false;
            }
            catch (SqlTypeException)
            {
                result = false;
            }
            catch (OverflowException)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Checks a Default value's length for string types only; any other type returns true.
        /// </summary>
        public static bool ValidateColumnLength(string columnValue, DbType dataType, int columnLength)
        {
            bool result = true;
            if (!columnValue.Contains(@"(")  // Do not check if the value contains a function or an expression
                && !columnValue.Contains(@"@")) // Do not check if the value contains a variable
            {
                if (dataType == DbType.AnsiString ||
                    dataType == DbType.String ||
                    dataType == DbType.AnsiStringFixedLength ||
                    dataType == DbType.StringFixedLength)
                {
                    // Strips an N' prefix, then a remaining opening quote, then one closing quote,
                    // and measures what is left. Example: N'abcd' leaves abcd, length 4, so a
                    // column of length 3 fails.
                    columnValue = columnValue.StartsWith(@"N'", StringComparison.CurrentCultureIgnoreCase) ? columnValue.Substring(2) : columnValue;
                    columnValue = columnValue.StartsWith(@"'", StringComparison.CurrentCultureIgnoreCase) ? columnValue.Substring(1) : columnValue;
                    columnValue = columnValue.EndsWith(@"'", StringComparison.CurrentCultureIgnoreCase) ? columnValue.Substring(0, columnValue.Length - 1) : columnValue;

                    // A column length of -1 accepts any value length.
                    result = columnValue.Length <= columnLength || columnLength == -1;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks that single quotes inside a quoted string value come in doubled pairs. The out
        /// flag reports leading whitespace in front of the opening delimiter.
        /// </summary>
        public static bool ValidateEscapedQuotes(string columnValue, DbType dataType, out bool invalidLeadingWhiteSpace)
        {
            bool result = true;
            invalidLeadingWhiteSpace = false;
            if (!columnValue.Contains(@"(")  // Do not check if the value contains a function or an expression
                && !columnValue.Contains(@"@")) // Do not check if the value contains a variable
            {
                if (dataType == DbType.AnsiString ||
                    dataType == DbType.String ||
                    dataType == DbType.AnsiStringFixedLength ||
                    dataType == DbType.StringFixedLength)
                {
                    string trimmedInput = columnValue.TrimStart();

                    // Set only when stripping the whitespace exposes an N' or ' delimiter; the
                    // count below still runs on the untrimmed value.
                    invalidLeadingWhiteSpace = trimmedInput.Length < columnValue.Length && (trimmedInput.StartsWith(@"N'", StringComparison.CurrentCultureIgnoreCase) || trimmedInput.StartsWith(@"'", StringComparison.CurrentCultureIgnoreCase));

                    // Uses the same delimiter stripping as ValidateColumnLength, so the count sees
                    // only the text between the outer quotes.
                    columnValue = columnValue.StartsWith(@"N'", StringComparison.CurrentCultureIgnoreCase) ? columnValue.Substring(2) : columnValue;
                    columnValue = columnValue.StartsWith(@"'", StringComparison.CurrentCultureIgnoreCase) ? columnValue.Substring(1) : columnValue;
                    columnValue = columnValue.EndsWith(@"'", StringComparison.CurrentCultureIgnoreCase) ? columnValue.Substring(0, columnValue.Length - 1) : columnValue;

                    // Counts the current run of consecutive quotes; a run of odd length means one
                    // quote was not doubled.
                    int singleQuotes = 0;
                    foreach (char c in columnValue)
                    {
                        if (c == '\'')
                        {
                            singleQuotes++;
                            continue;
                        }
                        // A run that ends on a non-quote must be even. Example: 'it''s' leaves
                        // it''s with a run of 2 and passes, while 'it's' leaves it's with a run of
                        // 1 and fails at s.
                        if (singleQuotes % 2 == 1)
                        {
                            result = false;
                            break;
                        }
                        // Resets the run after each non-quote character, so each run is judged on
                        // its own.
                        singleQuotes = 0;
                    }
                    // Catches an odd run at the end of the text, such as a value whose inner text
                    // ends in a lone quote.
                    if (singleQuotes % 2 == 1)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }
    }
}
