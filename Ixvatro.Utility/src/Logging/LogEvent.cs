/*
 * Represents one timestamped log entry and formats it as a single tab-separated line. A Start
 * event and its End event share a Guid, and the End event carries the time between them. Disposing
 * a Start event hands it back to its manager to write the matching End event, so a using block can
 * time a span of work.
 */
using System;
using System.Linq;

namespace Ixvatro.Utility.Logging
{
    public class LogEventArgs : EventArgs
    {
        public LogEvent LogEvent { get; private set; }

        public LogEventArgs(LogEvent logEvent)
        {
            LogEvent = logEvent;
        }
    }

    public class LogEvent : IDisposable
    {
        public void Dispose() => this.LogEnd();

        public LoggingManager LoggingManager { get; private set; }
        public LogType LogType { get; private set; }
        public string Category { get; private set; }
        public Guid Guid { get; private set; }
        public DateTime Timestamp { get; private set; }
        public TimeSpan? ElapsedTime { get; private set; }
        public string[] Messages { get; private set; }

        /// <summary>
        /// Returns null unless given a Start event. The copy keeps the start's manager, Guid,
        /// category and messages, gets a fresh timestamp, and stores the gap: a start at
        /// 10:00:00.000 ended at 10:00:01.250 gets ElapsedTime 00:00:01.25.
        /// </summary>
        public static LogEvent CreateEndEvent(LogEvent startLogEvent)
        {
            if (startLogEvent == null || startLogEvent.LogType != LogType.Start)
                return null;

            var endLogEvent = new LogEvent(startLogEvent.LoggingManager, startLogEvent.Guid, LogType.End, startLogEvent.Category, startLogEvent.Messages);
            endLogEvent.ElapsedTime = endLogEvent.Timestamp - startLogEvent.Timestamp;

            return endLogEvent;
        }

        public LogEvent(LoggingManager loggingManager, Guid guid, LogType logType, string category, params string[] messages)
        {
            LoggingManager = loggingManager;
            Guid = guid;
            LogType = logType;
            // Local clock time; ToString prints only the time of day, not the date.
            Timestamp = DateTime.Now;
            Category = category;
            Messages = messages;
        }

        public override string ToString()
        {
            if (LogType == LogType.End && ElapsedTime.HasValue)
            {
                return Timestamp.ToLongTimeString() + "\t" + Guid.ToString() + "\t" + LogType.ToString() + "\t" + Category + "\t" + ElapsedTime.ToString();
            }

            if (Messages == null || Messages.Length == 0)
            {
                return Timestamp.ToLongTimeString() + "\t" + Guid.ToString() + "\t" + LogType.ToString() + "\t" + Category;
            }

            // Tabs and line breaks inside messages become escape text, so each event stays one
            // line of tab-separated fields.
            return Timestamp.ToLongTimeString() + "\t" + Guid.ToString() + "\t" + LogType.ToString() + "\t" + Category + "\t" + string.Join("\t", Messages.Select(i => i.Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n")));
        }
    }

    public static class LogEventExtensions
    {
        public static void LogEnd(this LogEvent logEvent)
        {
            // A null event comes from a database start made while logging was disabled or with no
            // default manager; the default manager's IsQueryingDatabase flag is still cleared,
            // since LogStart(IDbCommand) raises it even when nothing is logged.
            if (logEvent != null)
            {
                logEvent.LoggingManager.LogEnd(logEvent);
            }
            else if (LoggingManager.HasDefaultLoggingManager)
            {
                LoggingManager.GetDefaultLoggingManager().IsQueryingDatabase = false;
            }
        }
    }
}
