/*
 * Four string comparison modes a message queue task can use.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum MessageQueueTaskStringCompareType
    {
        None,
        Contains,
        Exact,
        IgnoreCase
    }
}
