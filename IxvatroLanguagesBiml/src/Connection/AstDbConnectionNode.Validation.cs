/*
 * Adds one rule to database connection validation. After the inherited checks run, a
 * ConnectionString whose current value is null is reported as required, whether or not it was ever
 * assigned.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Languages.Biml.Connection
{
    public abstract partial class AstDbConnectionNode
    {
        /// <summary>
        /// A database connection cannot open without a connection string.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (ConnectionString == null)
            {
                ReportRequired(validationReporter, "ConnectionString");
            }
        }
    }
}
