/*
 * Extends IDataErrorInfo with separate error, warning and message counts.
 */
using System.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public interface IValidationInfo : IDataErrorInfo
    {
        int ErrorCount { get; }
        int WarningCount { get; }
        int MessageCount { get; }
    }
}
