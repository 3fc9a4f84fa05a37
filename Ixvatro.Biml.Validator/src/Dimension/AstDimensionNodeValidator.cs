/*
 * Runs every dimension-level check on one dimension, then hands the same dimension to the
 * relationship and hierarchy validators, all reporting into one ValidationReporter. Three checks
 * apply only when some reference to the dimension comes from an item whose exact runtime type is
 * AstCubeDimensionNode: at least one attribute, exactly one key attribute, and every attribute
 * related to the key. A dimension that no cube dimension references skips them. The other checks
 * run on every dimension and look at each attribute's key columns, name column and ordering
 * settings. No check depends on another's result, so their order only sets the order of the
 * reports.
 */
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.Dimension;

namespace Ixvatro.Biml.Validator.Validators.Dimension
{
    internal static class AstDimensionNodeValidator
    {
        /// <summary>
        /// Every check runs even when an earlier one has reported an error, so a dimension with no
        /// attributes still reaches the relationship and hierarchy validators.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstDimensionMetadataNode astDimensionNode)
        {
            ValidateDimensionHasAttribute(validationReporter, astDimensionNode);
            ValidateDimensionKeyAttribute(validationReporter, astDimensionNode);
            ValidateDimensionAttributeRelationships(validationReporter, astDimensionNode);
            ValidateNameColumnDefined(validationReporter, astDimensionNode);
            ValidateOrderByAttribute(validationReporter, astDimensionNode);
            ValidateAttributeKeyColumns(validationReporter, astDimensionNode);
            AstAttributeRelationshipNodeValidator.Validate(validationReporter, astDimensionNode);
            AstDimensionHierarchyNodeValidator.Validate(validationReporter, astDimensionNode);
        }

        /// <summary>
        /// Hands the per-attribute work to Common.ValidateDuplicateReferences, passing the
        /// dimension, the attribute and the attribute's KeyColumns collection.
        /// </summary>
        private static void ValidateAttributeKeyColumns(ValidationReporter validationReporter,
            AstDimensionMetadataNode astDimensionNode)
        {
            foreach (var attribute in astDimensionNode.Attributes)
            {
                Common.ValidateDuplicateReferences(astDimensionNode, validationReporter, attribute, attribute.KeyColumns);
            }
        }

        /// <summary>
        /// Holds two separate rules: a key-count rule and a rule that the key attribute keeps its
        /// attribute hierarchy enabled. The second rule runs whether or not a cube references the
        /// dimension.
        /// </summary>
        private static void ValidateDimensionKeyAttribute(ValidationReporter validationReporter, AstDimensionMetadataNode dimension)
        {
            // Fires for zero key attributes as well as for two or more; for example, three Key
            // attributes give a Count of 3, which is not 1.
            if (dimension.Attributes.Count(attribute => attribute.AttributeUsage == SsasAttributeUsage.Key) != 1)
            {
                // Comparing GetType() with typeof matches the exact type only, so references from
                // subclasses of AstCubeDimensionNode do not count.
                if (dimension.References.Any(item => item.ReferencingItem.GetType() == typeof(AstCubeDimensionNode)))
                {
                    var message = string.Format(CultureInfo.CurrentCulture,
                        "Dimension {0} must provide exactly one attribute with AttributeUsage = Key",
                        dimension.Name);
                    validationReporter.Report(dimension, "Attributes", Severity.Error, ValidationCode.SiDimension,
                        message, "Provide single key attribute");
                }
            }

            // Only the first key attribute is examined, so when several exist the later ones are
            // not checked for AttributeHierarchyEnabled.
            var keyAttribute =
                dimension.Attributes.FirstOrDefault(attribute => attribute.AttributeUsage == SsasAttributeUsage.Key);
            if (keyAttribute != null && !keyAttribute.AttributeHierarchyEnabled)
            {
                var message = string.Format(CultureInfo.CurrentCulture,
                    "Attribute {0} in Dimension {1} with AttributeUsage = Key cannot have AttributeHierarchyEnabled = false",
                    keyAttribute.Name, dimension.Name);
                validationReporter.Report(keyAttribute, "AttributeHierarchyEnabled", Severity.Error,
                    ValidationCode.SiDimension, message, "Enable attribute or no longer use it as a key");
            }
        }

        /// <summary>
        /// A cube-referenced dimension with zero attributes also fails the key-count rule in
        /// ValidateDimensionKeyAttribute, so that case yields two errors.
        /// </summary>
        private static void ValidateDimensionHasAttribute(ValidationReporter validationReporter,
            AstDimensionMetadataNode dimension)
        {
            if (dimension.Attributes.Count == 0)
            {
                if (dimension.References.Any(item => item.ReferencingItem.GetType() == typeof(AstCubeDimensionNode)))
                {
                    var message = string.Format(CultureInfo.CurrentCulture,
                        "Dimension {0} must have at least one attribute defined.",
                        dimension.Name);
                    validationReporter.Report(dimension, "Attributes", Severity.Error, ValidationCode.SiDimension,
                        message, "Create an attribute.");
                }
            }
        }

        private static void ValidateDimensionAttributeRelationships(ValidationReporter validationReporter,
            AstDimensionMetadataNode dimension)
        {
            if (dimension.References.Any(item => item.ReferencingItem.GetType() == typeof(AstCubeDimensionNode)))
            {
                // Each attribute for which IsAttributeRelatedToKey returns false gets its own
                // error. The report is attached to the dimension's Attributes property, not to the
                // attribute itself.
                foreach (var attribute in dimension.Attributes.Where(item => !item.IsAttributeRelatedToKey()))
                {
                    var message = string.Format(CultureInfo.CurrentCulture,
                        "Attribute {0} in dimension {1} must be related to the key attribute.",
                        attribute.Name,
                        dimension.Name);
                    validationReporter.Report(dimension, "Attributes", Severity.Error,
                        ValidationCode.SiDimension, message, "Add key attribute relationship");
                }
            }
        }

        private static void ValidateNameColumnDefined(ValidationReporter validationReporter, AstDimensionMetadataNode dimension)
        {
            // An attribute with zero or one key column needs no NameColumn. Only composite keys of
            // two or more columns without a NameColumn are reported.
            foreach (
                var attribute in
                    dimension.Attributes.Where(item => item.KeyColumns.Count > 1 && item.NameColumn == null))
            {
                var message = string.Format(CultureInfo.CurrentCulture,
                    "Attribute {0} in dimension {1} must have a Name column defined, since there are multiple key columns.",
                    attribute.Name,
                    dimension.Name);
                validationReporter.Report(dimension, "Attributes", Severity.Error, ValidationCode.SiDimension, message,
                    "Add key attribute relationship");
            }
        }

        private static void ValidateOrderByAttribute(ValidationReporter validationReporter, AstDimensionMetadataNode dimension)
        {
            // Only the AttributeKey and AttributeName options need an OrderByAttribute; other
            // OrderBy values pass even with OrderByAttribute unset. Unlike the dimension-level
            // reports above, this report is attached to the attribute itself.
            foreach (
                var attribute in
                    dimension.Attributes.Where(item => item.OrderByAttribute == null && (item.OrderBy == SsasOrderBy.AttributeKey || item.OrderBy == SsasOrderBy.AttributeName)))
            {
                var message = string.Format(CultureInfo.CurrentCulture, "Attribute {0} in dimension {1} must specify an OrderByAttribute, since it is using an attribute OrderBy option.", attribute.Name, dimension.Name);
                validationReporter.Report(attribute, "OrderByAttribute", Severity.Error, ValidationCode.SiDimension, message, "Add OrderByAttribute");
            }
        }
    }
}
