/*
 * Collects log events and sends each one to the outputs chosen by a LoggingMode flag set: an
 * in-memory text buffer read through FullLog, an observable LogEvents list, the LogMessage event,
 * and a file at LogFilePath. The public Log, LogStart and LogEnd overloads build LogEvent objects
 * that funnel into the protected Log(LogEvent), which writes every output under one lock. Nothing
 * is logged until IsEnabled is set true. A registered default instance lets the static TryDefault
 * methods log through it; they do nothing when none is registered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixvatro.Utility.Logging
{
    public class LoggingManager : INotifyPropertyChanged
    {
        private object _loggingLock = new object();
        private static LoggingManager _cachedDefaultLoggingManager;
        public static bool HasDefaultLoggingManager => _cachedDefaultLoggingManager != null;

        public static event EventHandler<LoggingManager> DefaultLoggingManagerChanged;

        /// <summary>
        /// Start events logged with cacheStartEvent true, in logging order; LogEnd(string, ...)
        /// searches from the end and removes what it matches.
        /// </summary>
        private List<LogEvent> _cachedStartLogEvents;

        public static void TryDefaultLog(string category, params string[] messages)
        {
            if (HasDefaultLoggingManager)
            {
                _cachedDefaultLoggingManager.Log(category, messages);
            }
        }

        public static void TryDefaultLog(string category, Exception e, params string[] messages)
        {
            if (HasDefaultLoggingManager)
            {
                _cachedDefaultLoggingManager.Log(category, e, messages);
            }
        }

        public static LogEvent TryDefaultLogStart(bool cacheStartEvent, string category, params string[] messages)
        {
            return HasDefaultLoggingManager ? _cachedDefaultLoggingManager.LogStart(cacheStartEvent, category, messages) : null;
        }

        public static void TryDefaultLogEnd(string category, params string[] messages)
        {
            if (HasDefaultLoggingManager)
            {
                _cachedDefaultLoggingManager.LogEnd(category, messages);
            }
        }

        public static LogEvent TryDefaultLogStart(IDbCommand command)
        {
            return TryDefaultLogStart(command, CommandBehavior.Default);
        }

        public static LogEvent TryDefaultLogStart(IDbCommand command, CommandBehavior commandBehavior)
        {
            return HasDefaultLoggingManager ? _cachedDefaultLoggingManager.LogStart(command, commandBehavior) : null;
        }

        public static LoggingManager GetDefaultLoggingManager()
        {
            return _cachedDefaultLoggingManager;
        }

        /// <summary>
        /// Replaces any earlier default, and passing null clears it; DefaultLoggingManagerChanged
        /// subscribers receive the new value with a null sender.
        /// </summary>
        public static void RegisterDefaultLoggingManager(LoggingManager loggingManager)
        {
            _cachedDefaultLoggingManager = loggingManager;
            OnDefaultLoggingManagerChanged(_cachedDefaultLoggingManager);
        }

        protected static void OnDefaultLoggingManagerChanged(LoggingManager loggingManager)
        {
            DefaultLoggingManagerChanged?.Invoke(null, loggingManager);
        }

        #region Public Properties
        public bool IncrementalOnly { get; private set; }
        public LoggingMode LoggingMode { get; private set; }
        public string LogFilePath { get; set; }

        private bool _isQueryingDatabase;
        /// <summary>
        /// Raised by LogStart(IDbCommand) and cleared by LogEnd(LogEvent) before the IsEnabled
        /// check, so it changes even while logging is disabled; notification fires only on an
        /// actual change.
        /// </summary>
        public bool IsQueryingDatabase
        {
            get
            {
                return _isQueryingDatabase;
            }
            set
            {
                if (_isQueryingDatabase != value)
                {
                    _isQueryingDatabase = value;
                    OnPropertyChanged(nameof(IsQueryingDatabase));
                }
            }
        }

        private bool _isEnabled;

        /// <summary>
        /// Defaults to false; every logging method checks it first and returns without creating an
        /// event while it is false.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Several flags can be set together, so FullText combined with File writes both the text
        /// buffer and the file.
        /// </summary>
        private bool LogToText => (LoggingMode & LoggingMode.FullText) == LoggingMode.FullText;
        private bool LogToEvents => (LoggingMode & LoggingMode.EventDriven) == LoggingMode.EventDriven;
        private bool LogToList => (LoggingMode & LoggingMode.List) == LoggingMode.List;
        private bool LogToFile => (LoggingMode & LoggingMode.File) == LoggingMode.File;

        #endregion

        /// <summary>
        /// The text buffer is created only with FullText and LogEvents only with List; otherwise
        /// LogEvents stays null.
        /// </summary>
        public LoggingManager(LoggingMode loggingMode)
        {
            _cachedStartLogEvents = new List<LogEvent>();
            LoggingMode = loggingMode;

            if (LogToText)
            {
                _builder = new StringBuilder();
            }

            if (LogToList)
            {
                LogEvents = new ObservableCollection<LogEvent>();
            }
        }

        /// <summary>
        /// Each start gets a new Guid that its End event reuses; returns null when disabled.
        /// Caching matters only for the by-category LogEnd; a caller holding the returned event can
        /// end it directly.
        /// </summary>
        public virtual LogEvent LogStart(bool cacheStartEvent, string category, params string[] messages)
        {
            if (!IsEnabled)
            {
                return null;
            }

            var guid = Guid.NewGuid();
            var startEvent = Log(guid, LogType.Start, category, messages);

            if (cacheStartEvent)
            {
                lock (_loggingLock)
                {
                    _cachedStartLogEvents.Add(startEvent);
                }
            }

            return startEvent;
        }

        public virtual void Log(string category, params string[] messages)
        {
            if (!IsEnabled)
            {
                return;
            }

            var guid = Guid.NewGuid();
            Log(guid, LogType.None, category, messages);
        }

        /// <summary>
        /// Writes one event per exception in the InnerException chain, outermost first, all sharing
        /// one Guid: an exception with one inner exception yields "Exception Level 1" then
        /// "Exception Level 2", each followed by the exception text and then the caller's messages.
        /// A null exception logs nothing.
        /// </summary>
        public virtual void Log(string category, Exception e, params string[] messages)
        {
            if (!IsEnabled)
            {
                return;
            }

            var guid = Guid.NewGuid();
            var exception = e;
            var level = 1;
            while (exception != null)
            {
                if (messages != null && messages.Length > 0)
                {
                    var temp = new List<string>();
                    temp.Add("Exception Level " + level);
                    temp.Add(exception.ToString());
                    temp.AddRange(messages);

                    Log(guid, LogType.None, category, temp.ToArray());
                }
                else
                {
                    Log(guid, LogType.None, category, "Exception Level " + level, exception.ToString());
                }

                exception = exception.InnerException;
                level++;
            }
        }

        /// <summary>
        /// The Start event's category names the operation and its messages are the masked
        /// connection string and the command text. It is not cached, so it is ended through
        /// LogEnd(LogEvent) or by disposing it.
        /// </summary>
        public virtual LogEvent LogStart(IDbCommand command, CommandBehavior commandBehavior)
        {
            IsQueryingDatabase = true;

            if (!IsEnabled)
            {
                return null;
            }

            var guid = Guid.NewGuid();
            string operation = commandBehavior == CommandBehavior.SchemaOnly ? "Query Schema" : "Query Execute";

            return Log(guid, LogType.Start, operation, MaskConnectionStringSecrets(command.Connection.ConnectionString), command.CommandText);
        }

        /// <summary>
        /// Parses with DbConnectionStringBuilder and replaces Password and Pwd values with
        /// asterisks before returning the rebuilt string. If the builder rejects the string with
        /// ArgumentException, an empty string is returned instead of the raw text; null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string MaskConnectionStringSecrets(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }

            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (var key in new[] { "Password", "Pwd" })
                {
                    if (builder.ContainsKey(key))
                    {
                        builder[key] = "*****";
                    }
                }

                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the most recent cached start with the same category and element-by-element equal
        /// messages (or both null), logs its End event, then removes it from the cache. With two
        /// identical open starts, the later one is ended first; with no match nothing happens.
        /// </summary>
        public virtual void LogEnd(string category, params string[] messages)
        {
            if (!IsEnabled)
            {
                return;
            }

            LogEvent startEvent;
            lock (_loggingLock)
            {
                startEvent = _cachedStartLogEvents.LastOrDefault(i => i.Category == category && ((i.Messages == null && messages == null) || (i.Messages != null && i.Messages.SequenceEqual(messages))));
            }
            if (startEvent != null)
            {
                Log(LogEvent.CreateEndEvent(startEvent));
                lock (_loggingLock)
                {
                    _cachedStartLogEvents.Remove(startEvent);
                }
            }
        }

        /// <summary>
        /// Logs the End event without looking up or removing the start in the cache.
        /// </summary>
        public virtual void LogEnd(LogEvent startLogEvent)
        {
            IsQueryingDatabase = false;

            if (IsEnabled && startLogEvent != null)
            {
                Log(LogEvent.CreateEndEvent(startLogEvent));
            }
        }

        /// <summary>
        /// Returns null when disabled, which is why LogStart can return null.
        /// </summary>
        protected virtual LogEvent Log(Guid guid, LogType logType, string category, params string[] messages)
        {
            if (!IsEnabled)
            {
                return null;
            }

            var logEvent = new LogEvent(this, guid, logType, category, messages);

            Log(logEvent);

            return logEvent;
        }

        /// <summary>
        /// Every output is written inside the lock, so PropertyChanged and LogMessage handlers run
        /// while it is held and see events one at a time in logging order.
        /// </summary>
        protected virtual void Log(LogEvent logEvent)
        {
            if (!IsEnabled)
            {
                return;
            }

            lock (_loggingLock)
            {
                if (LogToText)
                {
                    _builder.AppendLine(logEvent.ToString());
                    OnPropertyChanged(nameof(FullLog));
                }

                if (LogToList)
                {
                    LogEvents.Add(logEvent);
                }

                if (LogToEvents)
                {
                    OnLogMessage(logEvent);
                }

                if (LogToFile && !string.IsNullOrWhiteSpace(LogFilePath))
                {
                    try
                    {
                        // Creates the folder on first write when the path names one; a bare file
                        // name is written relative to the current directory.
                        if (!File.Exists(LogFilePath) && !string.IsNullOrEmpty(Path.GetDirectoryName(LogFilePath)))
                            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));

                        // Opens, appends and closes the file for each event; any exception here is
                        // swallowed so a file problem does not reach the caller.
                        File.AppendAllText(LogFilePath, logEvent?.ToString() + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                        // Ignore file writing errors
                    }
                }
            }
        }

        /// <summary>
        /// Clears the text buffer and list and raises ResetLog for event-driven listeners; the log
        /// file and the cached start events are left as they are.
        /// </summary>
        public virtual void Reset()
        {
            if (LogToText)
            {
                _builder = new StringBuilder();
                OnPropertyChanged(nameof(FullLog));
            }

            if (LogToList)
            {
                LogEvents.Clear();
            }

            if (LogToEvents)
            {
                OnResetLog();
            }
        }

        private StringBuilder _builder;

        public virtual string FullLog => _builder.ToString();

        public virtual ObservableCollection<LogEvent> LogEvents { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised for each event when EventDriven is in the mode, from inside the logging lock.
        /// </summary>
        public event EventHandler<LogEventArgs> LogMessage;

        protected virtual void OnLogMessage(LogEvent logEvent)
        {
            if (LogMessage != null)
            {
                LogMessage(this, new LogEventArgs(logEvent));
            }
        }

        public event EventHandler ResetLog;

        protected virtual void OnResetLog()
        {
            if (ResetLog != null)
            {
                ResetLog(this, new EventArgs());
            }
        }
    }
}
