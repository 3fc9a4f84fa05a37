/*
 * Forced execution outcomes; None is -1, so default(ForceExecutionResult) is Success, not None.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum ForceExecutionResult
    {
        None = -1,
        Success = 0,
        Failure = 1,
        Completion = 2
    }
}
