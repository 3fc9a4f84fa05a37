using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Biml.Validator.Validators.Task
{
    static partial class AstTransformNodeValidator
    {
        /// <summary>
        /// Runs the checks that belong to the component's type. The tests are independent, so a
        /// type that is a kind of another one (an Excel source is an OLE DB source) gets the checks
        /// of both.
        /// </summary>
        private static void ValidateTransform(ValidationReporter validationReporter, AstTransformationNode astTransformationNode)
        {
            var oleDbSource = astTransformationNode as AstOleDbSourceNode;
            if (oleDbSource != null)
            {
                ValidateOleDbSource(validationReporter, oleDbSource);

                // An Oracle connection on a source needs the Oracle client on this machine.
                if (oleDbSource.Connection is AstOracleConnectionNode)
                {
                    ValidateOracleClientInstalled(validationReporter, oleDbSource);
                }
            }

            var excelSource = astTransformationNode as AstExcelSourceNode;
            if (excelSource != null)
            {
                ValidateExcelDestination(validationReporter, excelSource);
            }

            var aggregate = astTransformationNode as AstAggregateNode;
            if (aggregate != null)
            {
                ValidateAggregate(validationReporter, aggregate);
            }

            var rawFileDestination = astTransformationNode as AstRawFileDestinationNode;
            if (rawFileDestination != null)
            {
                ValidateRawFileDestination(validationReporter, rawFileDestination);
            }

            var slowlyChangingDimension = astTransformationNode as AstSlowlyChangingDimensionNode;
            if (slowlyChangingDimension != null)
            {
                ValidateSlowlyChangingDimension(validationReporter, slowlyChangingDimension);
            }

            var lookup = astTransformationNode as AstLookupNode;
            if (lookup != null)
            {
                ValidateLookup(validationReporter, lookup);
            }

            var rowCount = astTransformationNode as AstRowCountNode;
            if (rowCount != null)
            {
                ValidateRowCount(validationReporter, rowCount);
            }

            var characterMap = astTransformationNode as AstCharacterMapNode;
            if (characterMap != null)
            {
                ValidateCharacterMap(validationReporter, characterMap);
            }
        }
    }
}
