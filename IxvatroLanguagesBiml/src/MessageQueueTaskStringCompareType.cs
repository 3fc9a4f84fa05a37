using System;

namespace Ixvatro.Languages.Biml
{
    public enum MessageQueueTaskStringCompareType
    {
        Contains,
        Exact,
        IgnoreCase,
        None
    }
}
