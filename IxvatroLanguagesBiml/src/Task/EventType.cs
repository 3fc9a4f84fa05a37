/*
 * Events that can be raised, covering validation, execution, progress, errors, warnings and
 * variable changes; OnError is zero.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum EventType
    {
        OnError,
        OnExecStatusChanged,
        OnInformation,
        OnPostExecute,
        OnPostValidate,
        OnPreExecute,
        OnPreValidate,
        OnProgress,
        OnQueryCancel,
        OnTaskFailed,
        OnVariableValueChanged,
        OnWarning
    }
}
