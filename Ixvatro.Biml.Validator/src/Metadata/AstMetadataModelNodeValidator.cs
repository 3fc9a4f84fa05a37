/*
 * Holds two stateless validators that report problems through the ValidationReporter. The first
 * rejects user-defined properties called Name on a metadata model and on each of its entities. The
 * second checks a tabular model: perspective tables, the filter directions of relationships per
 * table, partition rules, the ordinals of hierarchy levels and combinations of relationship
 * settings. The checks are independent, so one item can receive several reports in one pass.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Schema;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Tabular;

namespace Ixvatro.Biml.Validator.Validators.Metadata
{   
    internal static class AstMetadataModelNodeValidator
    {
        /// <summary>
        /// The comparison is ordinal and case-sensitive, so a property called name passes; each
        /// property called Name gives its own report, made against the model node rather than the
        /// property.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstMetadataModelNode astMetadataModelNode)
        {
            foreach (AstMetadataModelPropertyNode propertyNode in astMetadataModelNode.Properties)
            {
                if (propertyNode.Name == "Name")
                {
                    ReportNamePropertyError(validationReporter, astMetadataModelNode, "metadata model", astMetadataModelNode.Name);
                }
            }

            foreach (AstMetadataModelEntityNode entityNode in astMetadataModelNode.Entities)
            {
                ValidateMetadataModelEntity(validationReporter, entityNode);
            }
        }

        /// <summary>
        /// Applies the same rule as for the model, with reports made against the entity.
        /// </summary>
        private static void ValidateMetadataModelEntity(ValidationReporter validationReporter, AstMetadataModelEntityNode astMetadataModelEntityNode)
        {
            foreach (AstMetadataModelPropertyNode propertyNode in astMetadataModelEntityNode.Properties)
            {
                if (propertyNode.Name == "Name")
                {
                    ReportNamePropertyError(validationReporter, astMetadataModelEntityNode, "metadata model entity", astMetadataModelEntityNode.Name);
                }
            }
        }

        /// <summary>
        /// With parentTypeDescription "metadata model" and parentName Sales, the message reads "The
        /// metadata model Sales has a property called 'Name'...".
        /// </summary>
        private static void ReportNamePropertyError(ValidationReporter validationReporter, IFrameworkItem frameworkItem, string parentTypeDescription, string parentName)
        {
            validationReporter.Report(
                frameworkItem,
                "Name",
                Severity.Error,
                ValidationCode.Unknown,
                string.Format(CultureInfo.CurrentCulture, "The {0} {1} has a property called 'Name'. Since a 'Name' property is built into the model, it cannot be defined as a custom property.", parentTypeDescription, parentName),
                "Please use the built-in 'Name' property or change the name of this property.");
        }

    }

    /// <summary>
    /// Walks the perspectives first, then every table reference in the model; all reports use
    /// ValidationCode.Unknown.
    /// </summary>
    internal static class AstTabularModelNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, AstTabularModelNode astTabularModelNode)
        {
            foreach (AstTabularPerspectiveNode perspectiveNode in astTabularModelNode.Perspectives)
            {
                foreach (AstTabularPerspectiveTableReferenceNode tableRefNode in perspectiveNode.Tables)
                {
                    // IncludeAllColumns and an explicit column list exclude each other; an empty
                    // list with IncludeAllColumns passes.
                    if (tableRefNode.IncludeAllColumns && tableRefNode.Columns.Any())
                    {
                        validationReporter.Report(
                            tableRefNode,
                            "Columns",
                            Severity.Error,
                            ValidationCode.Unknown,
                            "Perspective tables cannot use IncludeAllColumns and also create custom columns.",
                            "Remove columns from the perspective table.");
                    }
                }
            }

            foreach (AstTabularMetadataReferenceNode tableRefNode in astTabularModelNode.Tables)
            {
                // Counts columns, not relationships: a column with two BothDirections
                // relationships counts once and passes, while columns A and B, each with one such
                // relationship, count 2 and give one report for the table.
                if ((tableRefNode.TabularTable.Columns.Count(x => x.Relationships.Any(y => y.FilterDirection == TabularRelationshipFilterDirection.BothDirections))) > 1)
                {
                    validationReporter.Report(
                            tableRefNode.TabularTable,
                            "Columns",
                            Severity.Error,
                            ValidationCode.Unknown,
                            string.Format("Table {0} already has a relationship where FilterDirection is set to BothDirections. Only one relationship per table with this setting is allowed.", tableRefNode.TabularTable.Name),
                            "Remove relationships with FilterDirection set to BothDirections.");
                }

                // Without AutoCreateSinglePartition, at least one partition must have DataView
                // Full or DefaultValue; a table with no partitions fails as well.
                if (!tableRefNode.TabularTable.AutoCreateSinglePartition)
                {
                    if (!tableRefNode.TabularTable.Partitions.Any(x => x.DataView == TabularDataViewType.Full || x.DataView == TabularDataViewType.DefaultValue))
                    {
                        validationReporter.Report(
                            tableRefNode.TabularTable,
                            "Partitions",
                            Severity.Error,
                            ValidationCode.Unknown,
                            "Each tabular table must have at least one partition with full DataView.",
                            "Add a partition with full DataView.");
                    }
                }

                // With AutoCreateSinglePartition, no partitions may be listed; this check and the
                // one above cannot both fire for the same table.
                if (tableRefNode.TabularTable.AutoCreateSinglePartition && tableRefNode.TabularTable.Partitions.Any())
                {
                    validationReporter.Report(
                        tableRefNode.TabularTable,
                        "Partitions",
                        Severity.Error,
                        ValidationCode.Unknown,
                        "Tabular tables cannot use AutoCreateSinglePartition and also create custom partitions.",
                        "Remove partitions from the table.");
                }

                foreach (AstTabularHierarchyNode hierarchy in tableRefNode.TabularTable.Hierarchies)
                {
                    // The sorted ordinals must be exactly 0, 1, 2 and so on; each position that
                    // differs gives its own report.
                    List<int> orderedOrdinals = hierarchy.Levels.ToList().Select(x => x.Ordinal).ToList();
                    orderedOrdinals.Sort();

                    // If every ordinal is 0, or there are no levels, the check is skipped, so
                    // levels that all keep ordinal 0 pass.
                    if (orderedOrdinals.Any(x => x != 0))
                    {
                        // Sorted ordinals 0, 2, 3 report 2 at index 1 and 3 at index 2; ordinals
                        // 0, 1, 1 report the second 1 at index 2.
                        for (int i = 0; i < orderedOrdinals.Count(); i++)
                        {
                            if (orderedOrdinals[i] != i)
                            {
                                validationReporter.Report(
                                hierarchy,
                                "Levels",
                                Severity.Error,
                                ValidationCode.Unknown,
                                "The ordinal values in " + hierarchy.ScopedName + ".Levels must start at 0 and cannot skip. Ordinal value " + orderedOrdinals[i] + " is invalid. ",
                                "Fix the ordinal values.");
                            }
                        }
                    }
                }

                foreach (AstTabularColumnBaseNode columnNode in tableRefNode.TabularTable.Columns)
                {
                    foreach (AstTabularSourcedRelationshipNode relationshipNode in columnNode.Relationships)
                    {
                        // Checked for every relationship on every column; a single relationship
                        // can fail both this rule and the RowLevelSecurity rule below, giving two
                        // reports.
                        if (relationshipNode.FilterDirection == TabularRelationshipFilterDirection.OneDirection && relationshipNode.Cardinality == TabularRelationshipCardinality.OneToOne)
                        {
                            validationReporter.Report(
                                relationshipNode,
                                "FilterDirection",
                                Severity.Error,
                                ValidationCode.Unknown,
                                string.Format("The relationship between column {0} and column {1} cannot have FilterDirection set to OneDirection and Cardinality set to OneToOne.", columnNode.Name, relationshipNode.TargetColumn.Name),
                                "Change FilterDirection to BothDirections");
                        }

                        // Any filter direction other than BothDirections fails when
                        // RowLevelSecurity is set.
                        if (relationshipNode.RowLevelSecurity && relationshipNode.FilterDirection != TabularRelationshipFilterDirection.BothDirections)
                    {
                            validationReporter.Report(
                                relationshipNode,
                                "RowLevelSecurity",
                                Severity.Error,
                                ValidationCode.Unknown,
                                string.Format("The relationship between column {0} and column {1} cannot have RowLevelSecurity enabled when the FilterDirection is set to OneDirection.", columnNode.Name, relationshipNode.TargetColumn.Name),
                                "Remove RowLevelSecurity from the relationship.");
                        }
                    }
                }
            }
        }
    }
}
