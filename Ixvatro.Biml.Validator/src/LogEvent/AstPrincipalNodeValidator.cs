/*
 * Flags a principal that holds more than one tabular model permission for the same model, checking
 * only the models listed in the root's TabularModels.
 */
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;

namespace Ixvatro.Biml.Validator.Validators.LogEvent
{
    public static class AstPrincipalNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, AstPrincipalNode astPrincipal, AstRootNode rootNode)
        {
            foreach (AstTabularModelNode model in rootNode.TabularModels)
            {
                // Three permissions for one model still give a single report; two models that are
                // each repeated give two reports with identical text.
                if (astPrincipal.Permissions.OfType<AstTabularModelPermissionNode>().Count(x => x.TabularModel == model) > 1)
                {
                    validationReporter.Report(
                        astPrincipal,
                        "Permissions",
                        Severity.Error,
                        ValidationCode.Unknown,
                        "Permissions cannot include more than one TabularModelPermission item for the same model.",
                        "Remove extra TabularModelPermission items.");
                }
            }
        }
    }
}
