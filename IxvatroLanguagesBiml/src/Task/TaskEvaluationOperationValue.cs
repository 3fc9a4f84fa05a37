using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Outcomes an evaluation can test for, with Success first at zero.
    /// </summary>
    public enum TaskEvaluationOperationValue
    {
        Success,
        Failure,
        Completion,
        Canceled
    }
}
