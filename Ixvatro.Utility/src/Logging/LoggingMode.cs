using System;

namespace Ixvatro.Utility.Logging
{
    /// <summary>
    /// The outputs a LoggingManager writes to. Flags, so several can be active at once.
    /// </summary>
    [Flags]
    public enum LoggingMode
    {
        None = 0,
        FullText = 1,
        EventDriven = 2,
        List = 4,
        File = 8,
    }
}
