/*
 * Checks each attribute relationship of a dimension for three problems and reports them through
 * the given ValidationReporter, without throwing or stopping early. Validate walks the dimension's
 * Relationships and runs the duplicate, self-reference and naming checks in turn on every
 * relationship, so one relationship can produce several reports. The checks share no state. Each
 * reads only the relationship, and the duplicate check also reads its parent's Relationships
 * collection.
 */
using System.Globalization;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.AstExtensions;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Modeling;

namespace Ixvatro.Biml.Validator.Validators.Dimension
{
    internal static class AstAttributeRelationshipNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, AstDimensionMetadataNode dimension)
        {
            foreach (var item in dimension.Relationships)
            {
                ValidateRelationshipDuplicates(validationReporter, item);
                ValidateRecursiveRelationship(validationReporter, item);
                ValidateRelationshipName(validationReporter, item);
            }
        }

        /// <summary>
        /// Compares the relationship with every other entry of its parent dimension's Relationships
        /// using StructureEquals, and skips itself by reference. Validate calls this for every
        /// relationship, so two structurally equal relationships A and B yield two warnings: one on
        /// A naming B and one on B naming A. Three equal entries yield six warnings.
        /// </summary>
        private static void ValidateRelationshipDuplicates(ValidationReporter validationReporter, AstAttributeRelationshipNode astRelationshipNode)
        {
            // A relationship whose parent is not an AstDimensionMetadataNode gets no duplicate
            // check at all.
            var collectionNode = astRelationshipNode.ParentItem as AstDimensionMetadataNode;

            if (collectionNode != null)
            {
                foreach (AstAttributeRelationshipNode othernode in collectionNode.Relationships)
                {
                    if (!ReferenceEquals(astRelationshipNode, othernode) && AstAttributeRelationshipNode.StructureEquals(astRelationshipNode, othernode))
                    {
                        var message = string.Format(CultureInfo.CurrentCulture, "The indexes {0} and {1} have identical structure", astRelationshipNode.Name, othernode.Name);
                        validationReporter.Report(astRelationshipNode, "DuplicateRelationship", Severity.Warning, ValidationCode.SiDuplicateRelationship, message, "Eliminate duplicate indexes");
                    }
                }
            }
        }

        private static void ValidateRecursiveRelationship(ValidationReporter validationReporter,
            AstAttributeRelationshipNode astRelationshipNode)
        {
            // ReferenceEquals is also true when both attributes are null, so a relationship with
            // neither parent nor child set is reported here too, with an empty attribute name in
            // the message.
            if (ReferenceEquals(astRelationshipNode.ParentAttribute, astRelationshipNode.ChildAttribute))
            {
                string parentName = astRelationshipNode.ParentAttribute != null
                    ? astRelationshipNode.ParentAttribute.Name
                    : string.Empty;
                var message =
                    string.Format(CultureInfo.CurrentCulture,
                        "Relationship {0} should not have the same attribute ({1}) for both parent and child.",
                        astRelationshipNode.Name, parentName);
                validationReporter.Report(astRelationshipNode, "ParentAttribute",
                    Severity.Error, ValidationCode.SiDimension,
                    message, "Change either the parent or child to a different attribute");
            }
        }

        private static void ValidateRelationshipName(ValidationReporter validationReporter,
            AstAttributeRelationshipNode astRelationshipNode)
        {
            // Names are compared only when a child attribute exists, so a relationship without a
            // child attribute passes silently. The string comparison is ordinal and
            // case-sensitive, so the names "Date" and "date" are reported as a mismatch.
            if (astRelationshipNode != null
                && astRelationshipNode.ChildAttribute != null
                && astRelationshipNode.Name != astRelationshipNode.ChildAttribute.Name)
            {
                var message =
                    string.Format(CultureInfo.CurrentCulture,
                        "The name of relationship '{0}' does not match the name of its child attribute ({1}).",
                        astRelationshipNode.Name, astRelationshipNode.ChildAttribute.Name);
                validationReporter.Report(astRelationshipNode, "ParentAttribute",
                    Severity.Warning, ValidationCode.SiDimensionRelationship,
                    message, "Change either the relationship name or the child attribute name.");
            }
        }
    }
}
