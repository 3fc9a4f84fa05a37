using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.Validator.Validators
{
    /// <summary>
    /// Checks shared by the cube and dimension validators.
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// A collection of references (a perspective's measure groups, an attribute's key columns)
        /// should name each item once. Every entry with the same structure as an earlier one is
        /// reported on the collection's parent.
        /// </summary>
        public static void ValidateDuplicateReferences(IFrameworkItem owner, ValidationReporter validationReporter, IFrameworkItem parent, IEnumerable<IFrameworkItem> references)
        {
            if (references == null)
            {
                return;
            }

            var seen = new List<IFrameworkItem>();
            foreach (IFrameworkItem reference in references)
            {
                if (seen.Any(item => item.StructureEquals(reference)))
                {
                    string message = string.Format(CultureInfo.CurrentCulture, "{0} in {1} references {2} more than once.", GetName(parent), GetName(owner), GetName(reference));
                    validationReporter.Report(parent, "DuplicateStructure", Severity.Error, ValidationCode.DuplicateColumnReferences, message, "Remove the duplicate reference.");
                }
                else
                {
                    seen.Add(reference);
                }
            }
        }

        private static string GetName(IFrameworkItem item)
        {
            var namedNode = item as AstNamedNode;
            return namedNode != null ? namedNode.Name : item.ToString();
        }
    }
}
