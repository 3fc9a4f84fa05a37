/*
 * Runs four checks on every attribute hierarchy of a dimension and sends each finding to the
 * ValidationReporter. Validate walks dimension.AttributeHierarchies and calls the checks in a
 * fixed order for each hierarchy; no check stops the others, so one hierarchy can collect several
 * reports. Each check finds the owning dimension again through the hierarchy's ParentItem rather
 * than using the dimension passed in, and does nothing when that parent is not an
 * AstDimensionMetadataNode. Findings differ in severity: a name clash with an attribute or a
 * repeated level attribute is an Error, identical structures are a Warning, and a hierarchy that
 * is not natural is only Info.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Schema;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Dimension;

namespace Ixvatro.Biml.Validator.Validators.Dimension
{
    internal static class AstDimensionHierarchyNodeValidator
    {
        /// <summary>
        /// The dimension argument only supplies the list of hierarchies; the checks themselves read
        /// the dimension from ParentItem.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstDimensionMetadataNode dimension)
        {
            foreach (AstDimensionHierarchyNode node in dimension.AttributeHierarchies)
            {
                ValidateHierarchyNames(validationReporter, node);
                ValidateHierarchyDuplicates(validationReporter, node);
                ValidateLevelDuplicates(validationReporter, node);
                ValidateHierarchyBackedByRelationships(validationReporter, node);
            }
        }

        /// <summary>
        /// Compares the hierarchy name with every attribute name on the parent dimension using
        /// ordinal string equality, so names differing only in case do not clash; one report is
        /// made no matter how many attributes match.
        /// </summary>
        private static void ValidateHierarchyNames(ValidationReporter validationReporter, AstDimensionHierarchyNode hierarchy)
        {
            AstDimensionMetadataNode parent = hierarchy.ParentItem as AstDimensionMetadataNode;
            if (parent != null && parent.Attributes.Any(item => item.Name == hierarchy.Name))
            {
                string message = string.Format(CultureInfo.CurrentCulture, "Hierarchy {0} on dimension {1} cannot have the same name as an attribute on the dimension.", hierarchy.Name, parent.Name);
                validationReporter.Report(hierarchy, "Name", Severity.Error, ValidationCode.DuplicateFrameworkItems, message, "Rename the hierarchy.");
            }
        }

        private static void ValidateHierarchyDuplicates(ValidationReporter validationReporter, AstDimensionHierarchyNode astHierarchyNode)
        {
            // If the hierarchy has the same structure (types and levels) as any other hierarchy in the dimension, it's a duplicate.
            AstDimensionMetadataNode astDimensionMetadataNode = astHierarchyNode.ParentItem as AstDimensionMetadataNode;
            if (astDimensionMetadataNode == null)
            {
                return;
            }

            // The list includes the hierarchy itself, which the reference check below skips. A
            // pair is reported twice: with identical hierarchies A and B, checking A reports (A,
            // B) and checking B reports (B, A), each against its own node.
            foreach (AstDimensionHierarchyNode hierarchyNode in astDimensionMetadataNode.AttributeHierarchies)
            {
                if (astHierarchyNode != hierarchyNode && AstDimensionHierarchyNode.StructureEquals(astHierarchyNode, hierarchyNode))
                {
                    string message = string.Format(CultureInfo.CurrentCulture, "The hierarchies {0} and {1} on dimension {2} have identical structures", astHierarchyNode.Name, hierarchyNode.Name, astDimensionMetadataNode.Name);
                    validationReporter.Report(astHierarchyNode, "DuplicateStructure", Severity.Warning, ValidationCode.DuplicateDimensionHierarchies, message, "Eliminate duplicate hierarchies");
                }
            }
        }

        private static void ValidateLevelDuplicates(ValidationReporter validationReporter, AstDimensionHierarchyNode astHierarchyNode)
        {
            AstDimensionMetadataNode astDimensionMetadataNode = astHierarchyNode.ParentItem as AstDimensionMetadataNode;
            if (astDimensionMetadataNode == null)
            {
                return;
            }

            // Maps each attribute to the first level that used it, so later repeats are named
            // together with that first level.
            Dictionary<AstAttributeNode, AstDimensionHierarchyLevelNode> keyColumns = new Dictionary<AstAttributeNode, AstDimensionHierarchyLevelNode>();

            foreach (AstDimensionHierarchyLevelNode level in astHierarchyNode.Levels)
            {
                // Levels with no attribute are skipped and never count as repeats.
                if (level.Attribute != null)
                {
                    // With levels L1 (attribute X), L2 (Y) and L3 (X), L3 hits the map and the
                    // report names L3 and L1; a fourth level on X would add a second report, still
                    // naming L1.
                    if (keyColumns.ContainsKey(level.Attribute))
                    {
                        string message = string.Format(CultureInfo.CurrentCulture, "The hierarchy {0} on dimension {1} uses the same attribute ({2}) for levels {3} and {4}.", astHierarchyNode.Name, astDimensionMetadataNode.Name, level.Attribute.Name, level.Name, keyColumns[level.Attribute].Name);

                        validationReporter.Report(
                            astHierarchyNode,
                            "DuplicateStructure",
                            Severity.Error,
                            ValidationCode.DuplicateColumnReferences,
                            message,
                            "Remove one of the levels or change the referenced attribute.");
                    }
                    else
                    {
                        keyColumns.Add(level.Attribute, level);
                    }
                }
            }
        }

        private static void ValidateHierarchyBackedByRelationships(ValidationReporter validationReporter, AstDimensionHierarchyNode astHierarchyNode)
        {
            AstDimensionMetadataNode astDimensionMetadataNode = astHierarchyNode.ParentItem as AstDimensionMetadataNode;
            // Natural hierarchies pass silently; any other hierarchy under a dimension gets one
            // Info report.
            if (astDimensionMetadataNode == null || astHierarchyNode.IsNaturalHierarchy)
            {
                return;
            }

            string message = string.Format(CultureInfo.CurrentCulture, "The hierarchy {0} on dimension {1} is not supported by a natural hierarchy ", astHierarchyNode.Name, astDimensionMetadataNode.Name);

            validationReporter.Report(
                astHierarchyNode,
                "MissingNaturalHierarchy",
                Severity.Info,
                ValidationCode.MissingSupportForNaturalHierarchy,
                message,
                "Create the appropriate attribute relationships for a natural hierarchy");
        }
    }
}
