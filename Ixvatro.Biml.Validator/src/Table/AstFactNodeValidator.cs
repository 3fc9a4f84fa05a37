/*
 * Checks each measure of a measure group and reports an Error on any measure whose aggregation
 * function needs a source column but has no AggregateColumn set.
 */
using System.Globalization;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.Fact;

namespace Ixvatro.Biml.Validator.Validators.Table
{
    internal static class AstFactNodeValidator
    {
        #region Static Members

        /// <summary>
        /// Only Count and CountRows may leave AggregateColumn null. A measure using any other
        /// function with a null AggregateColumn gets one Error on that attribute, while the same
        /// measure using Count gets none. A measure that has its column set is never reported here,
        /// whatever its function.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstMeasureGroupMetadataNode astFactNode)
        {
            foreach (var measure in astFactNode.Measures)
            {
                // Check to see if the AggregateFunction is one that requires and Aggregate Column
                if (measure.AggregateFunction != SsasAggregationFunction.Count &&
                    measure.AggregateFunction != SsasAggregationFunction.CountRows &&
                        // Check to see of the AggregateColumn attribute has been set
                        measure.AggregateColumn == null)
                {
                    string warningMessage = string.Format(CultureInfo.CurrentCulture, "Measure '{0}' is using an aggregation function that requires the selection of an aggregate column.", measure.ScopedName);
                    validationReporter.Report(measure, "AggregateColumn", Severity.Error, ValidationCode.BIML_BAD_ATTRIBUTE, warningMessage, "Select a column to aggregate");
                }
            }
        }

        #endregion
    }
}
