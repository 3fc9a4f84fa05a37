namespace Ixvatro.Utility.Logging
{
    /// <summary>
    /// Whether a log event opens a timed section, closes it, or stands alone.
    /// </summary>
    public enum LogType
    {
        None,
        Start,
        End,
    }
}
