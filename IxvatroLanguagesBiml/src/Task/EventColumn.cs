/*
 * Event fields that can be chosen, such as computer or message text.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum EventColumn
    {
        Computer,
        DataBytes,
        ExecutionID,
        MessageText,
        Operator,
        SourceID,
        SourceName
    }
}
