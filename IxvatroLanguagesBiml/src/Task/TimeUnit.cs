using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Calendar time units listed alphabetically, so Day is zero.
    /// </summary>
    public enum TimeUnit
    {
        Day,
        Hour,
        Month,
        Week,
        Year
    }
}
