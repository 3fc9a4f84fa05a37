/*
 * Checks that a package project marks at most one of its packages as the startup object, and
 * reports a single error when two or more do. Zero startup packages are accepted.
 */
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Project;

namespace Ixvatro.Biml.Validator.Validators.PackageProject
{
    internal static class AstPackageProjectNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, AstPackageProjectNode packageProjectNode)
        {
            // Validate startup package count is zero or one
            if (packageProjectNode.Packages.Count(i => i.IsStartupObject) > 1)
            {
                // The message is formatted with the invariant culture. The report passes only the
                // project node, the severity and the two texts, with no property name or
                // validation code.
                var errorMessage = string.Format(CultureInfo.InvariantCulture,
                    "Package Project '{0}' has multiple package references set as startup objects.",
                    packageProjectNode.Name);

                validationReporter.Report(packageProjectNode, Severity.Error, errorMessage,
                    "Choose at most one startup object for each package project.");
            }
        }
    }
}
