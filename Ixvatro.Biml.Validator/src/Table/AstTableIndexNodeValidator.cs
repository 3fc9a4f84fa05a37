/*
 * Warns about indexes of a table that duplicate one another in structure. Validate walks the
 * table's AllMergedIndexes. For each index, ValidateIndexDuplicates compares it with every other
 * merged index of its parent table using AstTableIndexNode.StructureEquals, and reports a Warning
 * on the index being checked.
 */
using System.Data;
using System.Globalization;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Table;


namespace Ixvatro.Biml.Validator.Validators.Table
{
    internal static class AstTableIndexNodeValidator
    {
        #region Public Methods

        public static void Validate(ValidationReporter validationReporter, AstTableNode astTableNode)
        {
            // Loop through indexes and validate
            foreach (AstTableIndexNode astIndexNode in astTableNode.AllMergedIndexes)
            {
                // Each index is checked independently against the full list, so the outer walk and
                // the inner comparison both run over AllMergedIndexes.
                ValidateIndexDuplicates(validationReporter, astIndexNode);
            }
        }
        #endregion
        #region Private Methods

        private static void ValidateNoXmlColumnsInIndex(ValidationReporter validationReporter, AstTableIndexNode index)
        {
            foreach (AstTableIndexColumnNode item in index.Columns)
            {
                if (item.Column != null && item.Column.DataType == DbType.Xml)
                {
                    string warningMessage = string.Format(CultureInfo.CurrentCulture, "The standard index '{0}' does not support column '{1}' of Xml data type", index.ScopedName, item.Column.ScopedName);
                    validationReporter.Report(index, "Columns", Severity.Error,ValidationCode.DuplicateIndex, warningMessage, "Use only columns of non-Xml type.");
                }
            }
        }
        
        /// <summary>
        /// The table used for comparison comes from the index's ParentItem, not from the table
        /// passed to Validate; if that parent is not an AstTableNode, nothing is compared. Because
        /// every index is checked against all the others, a pair A and B with equal structure
        /// yields two warnings, one on A naming B and one on B naming A. Three equal indexes yield
        /// six.
        /// </summary>
        private static void ValidateIndexDuplicates(ValidationReporter validationReporter, AstTableIndexNode astIndexNode)
        {
            AstTableNode astTableNode = astIndexNode.ParentItem as AstTableNode;

            if (astTableNode != null)
            {
                foreach (AstTableIndexNode astMatchNode in astTableNode.AllMergedIndexes)
                {
                    // The reference check keeps an index from being compared with itself, which
                    // would always match.
                    if (astIndexNode != astMatchNode && AstTableIndexNode.StructureEquals(astIndexNode, astMatchNode))
                    {
                        string warningMessage = string.Format(CultureInfo.CurrentCulture, "The indexes {0} and {1} have identical structure",
                            astIndexNode.Name, astMatchNode.Name);

                        validationReporter.Report(astIndexNode, "DuplicateIndex", Severity.Warning,ValidationCode.DuplicateIndex, warningMessage, "Eliminate duplicate indexes");
                    }
                }
            }
        }
        #endregion
       
    }
    }
