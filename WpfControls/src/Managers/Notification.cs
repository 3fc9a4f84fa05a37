/*
 * Holds one notification's serializable state (identity, text, timing, importance, dismissal flag,
 * and a command given only as names) and raises change events so bound views refresh. Each setter
 * raises PropertyChanged only when the value really changes. Setters whose values feed a computed
 * property also announce that property: ExpirationLabel for the timing fields, Command for the
 * three command-name fields. Dismiss marks the item dismissed and then tells the
 * NotificationManager singleton. Command is resolved by reflection on every read, from the stored
 * names, to the value of a static property.
 */
namespace Ixvatro.Windows.Controls.Managers
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Input;
    using global::Ixvatro.Windows.Controls.Command;

    /// <summary>
    /// Only [DataMember] properties are serialized. DataContractSerializer creates instances
    /// without running the constructor, so Dismiss is also set once deserialization completes.
    /// </summary>
    [DataContract]
    public class Notification : INotifyPropertyChanged
    {
        public Notification()
        {
            // The command is bound to this instance's OnDismiss, so executing it from a view
            // affects only this notification.
            this.Dismiss = new DelegateCommand(this.OnDismiss);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.Dismiss = new DelegateCommand(this.OnDismiss);
        }

        private void OnDismiss()
        {
            // The flag is set, and its change event raised, before the manager is told, so
            // whatever the manager does in NotifyChildUpdated runs with IsDismissed already true.
            this.IsDismissed = true;
            NotificationManager.GetInstance().NotifyChildUpdated();
        }

        public ICommand Dismiss { get; private set; }

        #region UniqueId Property

        private string _uniqueId;

        [DataMember]
        public string UniqueId
        {
            get
            {
                return _uniqueId;
            }

            set
            {
                // The inequality guard, repeated in every setter here, means assigning an equal
                // value raises no event; for strings this is an ordinal value comparison, so a
                // null and an empty string count as different.
                if (_uniqueId != value)
                {
                    _uniqueId = value;
                    OnPropertyChanged("UniqueId");
                }
            }
        }

        #endregion

        #region Title Property

        private string _title;

        [DataMember]
        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        #endregion

        #region Description Property

        private string _description;

        [DataMember]
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        #endregion

        #region CreatedDateTime Property

        private DateTime _createdDateTime;

        [DataMember]
        public DateTime CreatedDateTime
        {
            get
            {
                return _createdDateTime;
            }

            set
            {
                if (_createdDateTime != value)
                {
                    _createdDateTime = value;
                    OnPropertyChanged("CreatedDateTime");
                }
            }
        }

        #endregion

        #region ExpirationDateTime Property

        private DateTime? _expirationDateTime;

        [DataMember]
        public DateTime? ExpirationDateTime
        {
            get
            {
                return _expirationDateTime;
            }

            set
            {
                if (_expirationDateTime != value)
                {
                    _expirationDateTime = value;
                    OnPropertyChanged("ExpirationDateTime");
                    // ExpirationLabel is computed from this value and has no setter of its own, so
                    // its change must be announced here for bindings to re-read it.
                    OnPropertyChanged("ExpirationLabel");
                }
            }
        }

        #endregion

        #region NotificationImportance Property

        private NotificationImportance _notificationImportance;

        [DataMember]
        public NotificationImportance NotificationImportance
        {
            get
            {
                return _notificationImportance;
            }

            set
            {
                if (_notificationImportance != value)
                {
                    _notificationImportance = value;
                    OnPropertyChanged("NotificationImportance");
                }
            }
        }

        #endregion

        #region SessionOnly Property

        private bool _sessionOnly;

        [DataMember]
        public bool SessionOnly
        {
            get
            {
                return _sessionOnly;
            }

            set
            {
                if (_sessionOnly != value)
                {
                    _sessionOnly = value;
                    OnPropertyChanged("SessionOnly");
                    // SessionOnly makes ExpirationLabel return an empty string whatever the date,
                    // so toggling it changes the label too.
                    OnPropertyChanged("ExpirationLabel");
                }
            }
        }

        #endregion

        #region IsDismissed Property

        private bool _isDismissed;

        [DataMember]
        public bool IsDismissed
        {
            get
            {
                return _isDismissed;
            }

            set
            {
                if (_isDismissed != value)
                {
                    _isDismissed = value;
                    OnPropertyChanged("IsDismissed");
                }
            }
        }

        #endregion

        #region CommandAssemblyName Property

        private string _commandAssemblyName;

        [DataMember]
        public string CommandAssemblyName
        {
            get
            {
                return _commandAssemblyName;
            }

            set
            {
                if (_commandAssemblyName != value)
                {
                    _commandAssemblyName = value;
                    OnPropertyChanged("CommandAssemblyName");
                    // Command is rebuilt from all three name fields on each read, so changing any
                    // one of them announces Command again.
                    OnPropertyChanged("Command");
                }
            }
        }

        #endregion

        #region CommandClassName Property

        private string _commandClassName;

        [DataMember]
        public string CommandClassName
        {
            get
            {
                return _commandClassName;
            }

            set
            {
                if (_commandClassName != value)
                {
                    _commandClassName = value;
                    OnPropertyChanged("CommandClassName");
                    OnPropertyChanged("Command");
                }
            }
        }

        #endregion

        #region CommandPropertyName Property

        private string _commandPropertyName;

        [DataMember]
        public string CommandPropertyName
        {
            get
            {
                return _commandPropertyName;
            }

            set
            {
                if (_commandPropertyName != value)
                {
                    _commandPropertyName = value;
                    OnPropertyChanged("CommandPropertyName");
                    OnPropertyChanged("Command");
                }
            }
        }

        #endregion

        #region CommandParameter Property

        private string _commandParameter;

        [DataMember]
        public string CommandParameter
        {
            get
            {
                return _commandParameter;
            }

            set
            {
                if (_commandParameter != value)
                {
                    _commandParameter = value;
                    OnPropertyChanged("CommandParameter");
                }
            }
        }

        #endregion

        public ICommand Command
        {
            get
            {
                // All three names must be non-null; if any is missing the getter falls through and
                // returns null without touching reflection.
                if (this.CommandAssemblyName != null && this.CommandClassName != null && this.CommandPropertyName != null)
                {
                    // Assembly.Load takes a display name and throws if no such assembly can be
                    // loaded, so a bad assembly name surfaces as an exception from this getter
                    // rather than as null.
                    Assembly assembly = Assembly.Load(this.CommandAssemblyName);
                    if (assembly != null)
                    {
                        // With throwOnError set to false, an unknown class name gives null here,
                        // and the getter then returns null.
                        Type type = assembly.GetType(this.CommandClassName, false);
                        if (type != null)
                        {
                            // GetProperty looks only for a public property with exactly this name;
                            // with no match the result is null.
                            PropertyInfo property = type.GetProperty(this.CommandPropertyName);
                            if (property != null)
                            {
                                // The null target means the property is read as a static member; a
                                // value that is not an ICommand becomes null through the as cast.
                                return property.GetValue(null, null) as ICommand;
                            }
                        }
                    }
                }

                return null;
            }
        }

        public string ExpirationLabel
        {
            get
            {
                if (this.SessionOnly)
                {
                    return string.Empty;
                }

                if (!this.ExpirationDateTime.HasValue)
                {
                    return string.Empty;
                }

                // ExpirationDateTime is measured against UtcNow, so it is treated as a UTC time.
                // The label is computed when read and is not refreshed as time passes, since
                // events fire only from the setters.
                TimeSpan span = this.ExpirationDateTime.Value.Subtract(DateTime.UtcNow);

                // Each unit is truncated and clamped at zero, so the largest whole unit wins. For
                // 1 day 5 hours ahead, TotalDays is about 1.2, giving "Expires in 1 days"; for
                // 23.5 hours, days is 0 and hours is 23, giving "Expires in 23 hours".
                int days = Math.Max((int)span.TotalDays, 0);
                if (days > 0)
                {
                    return string.Format(CultureInfo.InvariantCulture, "Expires in {0} days", days);
                }

                int hours = Math.Max((int)span.TotalHours, 0);
                if (hours > 0)
                {
                    return string.Format(CultureInfo.InvariantCulture, "Expires in {0} hours", hours);
                }

                int minutes = Math.Max((int)span.TotalMinutes, 0);
                if (minutes > 0)
                {
                    return string.Format(CultureInfo.InvariantCulture, "Expires in {0} minutes", minutes);
                }

                // Reached when under one minute remains or the date has already passed: negative
                // spans clamp to 0 at every step, so the label is empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// This property is required because WPF behaves oddly when you provide a path 
        /// that is an empty string in embedded XAML. In this case we simply want to display
        /// an empty string when the notification can't expire, but this means we need to be able
        /// to branch on the fly in XAML.
        /// </summary>
        public string ExpirationLabelVerbose
        {
            get
            {
                if (this.SessionOnly)
                {
                    // SessionOnly is checked first, so "Session" is shown even when an expiration
                    // date is also set.
                    return "Session";
                }

                if (!this.ExpirationDateTime.HasValue)
                {
                    // "Never" appears only for a notification that is not session-only and has no
                    // expiration date.
                    return "Never";
                }

                // Otherwise this matches ExpirationLabel, which can still be empty when less than
                // a minute remains or the date has already passed.
                return this.ExpirationLabel;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // The names passed by the setters are string literals and must match the property
                // names exactly, or bindings on that property will not update.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
