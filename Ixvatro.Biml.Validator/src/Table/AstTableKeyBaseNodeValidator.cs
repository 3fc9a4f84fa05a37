/*
 * Checks the keys of a table for three things: at most one primary key or identity, no
 * structurally equal keys, and suitable key columns. Validate first counts primary keys and
 * identities over AllMergedKeys. It then runs the duplicate check and the column checks for each
 * merged key. Findings go to the reporter as errors or warnings, and no node is changed.
 */
using System;
using System.Globalization;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.Validator.Validators.Table
{
    internal static class AstTableKeyBaseNodeValidator
    {
        #region Public Methods

        public static void Validate(ValidationReporter validationReporter, AstTableNode astTableNode)
        {
            ValidateOnePrimaryKey(validationReporter, astTableNode);

            foreach (AstTableKeyBaseNode astKeyNode in astTableNode.AllMergedKeys)
            {
                ValidateKeyDuplicates(validationReporter, astKeyNode);
                ValidateKeyColumns(validationReporter, astKeyNode);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs independent checks on one key: an empty column list, identity-specific rules, and
        /// nullable columns on keys that are not unique keys. A single key can collect several
        /// reports from one call.
        /// </summary>
        private static void ValidateKeyColumns(ValidationReporter validationReporter, AstTableKeyBaseNode astKeyNode)
        {
            AstTableIdentityNode identityNode = astKeyNode as AstTableIdentityNode;
            AstTableUniqueKeyNode uniqueConstraintNode = astKeyNode as AstTableUniqueKeyNode;

            // A null column list and an empty one are treated alike and reported as an Error
            // naming the key and its owning table.
            if (astKeyNode.Columns == null || astKeyNode.Columns.Count == 0)
            {
                validationReporter.Report(astKeyNode, "Columns", Severity.Error,ValidationCode.ColumnMissing,
                    string.Format(CultureInfo.CurrentCulture, "Key {0} on table {1} is specified with no columns",
                    astKeyNode.Name, astKeyNode.FirstParent<AstTableNode>().Name),
                    "Specify a column for the key");
            }

            if (identityNode != null)
            {
                // An identity with a column count other than one gets only a Warning, and its
                // columns are still type-checked below.
                if (identityNode.Columns.Count != 1)
                {
                    validationReporter.Report(astKeyNode, "Columns", Severity.Warning, ValidationCode.INVALIDKEYCOLUMNCOUNT,
                        "Identity key specified with invalid column count",
                        "Specify a single column for identity keys");
                }

                foreach (AstTableKeyColumnNode columnNode in identityNode.Columns)
                {
                    // Key columns that do not resolve to a table column are skipped by the type
                    // check.
                    if (columnNode.Column != null)
                    {
                        var columnType = columnNode.Column.DataType;
                        // A non-empty CustomType exempts the column from the type list; otherwise
                        // its DbType must be one of the ten listed numeric types. An identity
                        // column of DbType.String with no CustomType gets an Error on the column's
                        // DataType. An Int32 column passes, and so does a String column with a
                        // CustomType set.
                        if (string.IsNullOrEmpty(columnNode.Column.CustomType) &&
                            columnType != System.Data.DbType.Byte &&
                            columnType != System.Data.DbType.Decimal &&
                            columnType != System.Data.DbType.Int16 &&
                            columnType != System.Data.DbType.Int32 &&
                            columnType != System.Data.DbType.Int64 &&
                            columnType != System.Data.DbType.SByte &&
                            columnType != System.Data.DbType.UInt16 &&
                            columnType != System.Data.DbType.UInt32 &&
                            columnType != System.Data.DbType.UInt64 &&
                            columnType != System.Data.DbType.VarNumeric)
                        {
                            validationReporter.Report(columnNode.Column, "DataType", Severity.Error, ValidationCode.IDENTITYKEYCOLUMNTYPEINVALID,
                                "Identity key columns must be of a numeric type",
                                "Specify a suitable custom type or a column type of Byte, Decimal, Int16, Int32, Int64, SByte, UInt16, UInt32, UInt64, or VarNumeric");
                        }
                    }
                }
            }

            // Unique keys are exempt here. Primary keys, identities and any other key type get one
            // Warning per nullable column, reported on the key column node rather than on the key.
            if (uniqueConstraintNode == null && astKeyNode.Columns != null)
            {
                foreach (AstTableKeyColumnNode columnNode in astKeyNode.Columns)
                {
                    if (columnNode.Column != null && columnNode.Column.IsNullable)
                    {
                        string warningMessage = string.Format(CultureInfo.CurrentCulture,
                            "The key {0} has nullable column {1}",
                            astKeyNode.Name, columnNode.Column.Name);

                        validationReporter.Report(columnNode, "NullableKeyColumn", Severity.Warning,ValidationCode.BIML_CONSTRAINT_NULL,
                            warningMessage,
                            "Set IsNullable to False");
                    }
                }
            }
        }

        /// <summary>
        /// Primary keys and identities share one counter. A table with one primary key and one
        /// identity counts 2 and gets a single Warning, the same as a table with two primary keys.
        /// A table with neither is not reported here.
        /// </summary>
        private static void ValidateOnePrimaryKey(ValidationReporter validationReporter, AstTableNode astTableNode)
        {
            if (astTableNode != null)
            {
                int primaryKeyOrIdentityCount = 0;

                foreach (AstTableKeyBaseNode astKeyNode in astTableNode.AllMergedKeys)
                {
                    AstTableIdentityNode identityNode = astKeyNode as AstTableIdentityNode;

                    if (astKeyNode is AstTablePrimaryKeyNode)
                    {
                        primaryKeyOrIdentityCount++;
                    }
                    else if (identityNode != null)
                    {
                        primaryKeyOrIdentityCount++;
                    }
                }

                if (primaryKeyOrIdentityCount > 1)
                {
                    string warningMessage = string.Format(CultureInfo.CurrentCulture, "Table {0} can only have one primary key or identity key defined.",
                        astTableNode.Name);

                    validationReporter.Report(astTableNode, "DuplicateKey", Severity.Warning, ValidationCode.DuplicateKey,
                        warningMessage,
                        "Remove additional primary keys and identities.");
                }
            }
        }

        /// <summary>
        /// Like the index check, this compares the key with every merged key of its ParentItem
        /// table. Each structurally equal pair therefore gets two warnings, one on each key naming
        /// the other.
        /// </summary>
        private static void ValidateKeyDuplicates(ValidationReporter validationReporter, AstTableKeyBaseNode astKeyNode)
        {
            AstTableNode astTableNode = astKeyNode.ParentItem as AstTableNode;

            if (astTableNode != null)
            {
                foreach (AstTableKeyBaseNode astMatchNode in astTableNode.AllMergedKeys)
                {
                    if (astKeyNode != astMatchNode && AstTableKeyBaseNode.StructureEquals(astKeyNode, astMatchNode))
                    {
                        string warningMessage = string.Format(CultureInfo.CurrentCulture, "The keys {0} and {1} have identical structure",
                            astKeyNode.Name, astMatchNode.Name);

                        validationReporter.Report(astKeyNode, "DuplicateKey", Severity.Warning,ValidationCode.DuplicateKey,
                            warningMessage, "Eliminate duplicate keys");
                    }
                }
            }
        }
        #endregion
    }
}
