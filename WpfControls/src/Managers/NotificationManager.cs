/*
 * Holds the application's notifications in one process-wide instance and exposes both the full
 * collection and a filtered view of those still active. Creating the instance starts an
 * asynchronous request to a licensing web service for the current serial or license code, and each
 * notification returned is merged in on the UI thread. Callers add notifications through the
 * public Notify overloads, remove them by id with RevokeNotify, and persist the non-session-only
 * ones with Serialize and Deserialize. Merging by UniqueId restores the dismissed state of entries
 * already present.
 */
namespace Ixvatro.Windows.Controls.Managers
{
    using Behaviors;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using Command;
    using Ixvatro.Utility.Web;

    public class NotificationManager : INotifyPropertyChanged
    {
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Volatile so that the unlocked null check in GetInstance sees a fully published instance
        /// created on another thread.
        /// </summary>
        private static volatile NotificationManager _notificationManager;
        private readonly System.Collections.ObjectModel.ObservableCollection<Notification> _notifications;

        private NotificationManager()
        {
            this._notifications = new System.Collections.ObjectModel.ObservableCollection<Notification>();

            DismissAll = new DelegateCommand(OnDismissAll);
            // The view filters the shared collection in place. Changes to an item's properties do
            // not re-run the filter by themselves, which is why the dismissal paths call Refresh.
            ActiveNotifications = new ListCollectionView(_notifications) { Filter = OnFilterNotifications };

            // The request is issued inside the constructor, so the first GetInstance call also
            // starts the download.
            GetNotificationsForSerialAsync(InstallationManager.GetInstance().LicenseKey.GetSerialOrLicenseCode());
        }

        /// <summary>
        /// A notification is active when it is not dismissed and either has no expiry or expires
        /// later than the current local time. The filter is evaluated only when the view refreshes,
        /// so an item that has just expired stays visible until the next refresh.
        /// </summary>
        private bool OnFilterNotifications(object o)
        {
            Notification notification = o as Notification;
            if (notification != null)
            {
                if (!notification.IsDismissed)
                {
                    return notification.ExpirationDateTime.HasValue ? notification.ExpirationDateTime.Value > DateTime.Now : true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Lets a notification whose own state has changed make the view apply the filter again.
        /// </summary>
        internal void NotifyChildUpdated()
        {
            ActiveNotifications.Refresh();
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check stops two threads that both saw null from creating two instances.
        /// </summary>
        public static NotificationManager GetInstance()
        {
            if (_notificationManager == null)
            {
                lock (SyncRoot)
                {
                    if (_notificationManager == null)
                    {
                        _notificationManager = new NotificationManager();
                    }
                }
            }
            return _notificationManager;
        }

        /// <summary>
        /// The instance is kept; only session-only notifications are removed. Iterating over a
        /// ToList snapshot allows entries to be removed from the live collection during the loop.
        /// </summary>
        public static void ClearInstance()
        {
            if (_notificationManager != null)
            {
                foreach (var notification in _notificationManager.Notifications.ToList())
                {
                    if (notification.SessionOnly)
                    {
                        _notificationManager.Notifications.Remove(notification);
                    }
                }
            }
        }

        public ListCollectionView ActiveNotifications { get; private set; }

        public System.Collections.ObjectModel.ObservableCollection<Notification> Notifications
        {
            get
            {
                return _notifications;
            }
        }

        /// <summary>
        /// Merges notifications from the service or from deserialization. An unknown id is added as
        /// given. For a known id, only an incoming notification that is not session-only copies its
        /// IsDismissed value onto the cached entry; the cached entry's other fields stay as they
        /// are.
        /// </summary>
        private void Notify(Notification notification)
        {
            var cachedNotification = Notifications.FirstOrDefault(i => i.UniqueId == notification.UniqueId);
            if (cachedNotification == null)
            {
                Notifications.Add(notification);
            }
            else if (!notification.SessionOnly)
            {
                cachedNotification.IsDismissed = notification.IsDismissed;
                ActiveNotifications.Refresh();
            }
        }

        public void Notify(string uniqueId, NotificationImportance notificationImportance, string title, string description, bool sessionOnly)
        {
            Notify(uniqueId, notificationImportance, title, description, sessionOnly, null);
        }

        public void Notify(string uniqueId, NotificationImportance notificationImportance, string title, string description, bool sessionOnly, DateTime? expirationDateTime)
        {
            Notify(uniqueId, notificationImportance, title, description, sessionOnly, expirationDateTime, null, null, null, null);
        }

        /// <summary>
        /// An existing UniqueId makes this call a no-op, so repeated calls with the same id neither
        /// duplicate nor update the entry. The command is stored by name only (assembly full name,
        /// class and property) together with a parameter, and a null parameter is stored as an
        /// empty string.
        /// </summary>
        public void Notify(string uniqueId, NotificationImportance notificationImportance, string title, string description, bool sessionOnly, DateTime? expirationDateTime, System.Reflection.Assembly commandAssembly, string commandClassName, string commandPropertyName, string commandParameter)
        {
            var cachedNotification = Notifications.FirstOrDefault(i => i.UniqueId == uniqueId);
            if (cachedNotification == null)
            {
                Notifications.Add(new Notification
                {
                    UniqueId = uniqueId,
                    NotificationImportance = notificationImportance,
                    Title = title,
                    Description = description,
                    CreatedDateTime = DateTime.Now,
                    ExpirationDateTime = expirationDateTime,
                    SessionOnly = sessionOnly,
                    CommandAssemblyName = commandAssembly == null ? null : commandAssembly.FullName,
                    CommandClassName = commandClassName,
                    CommandPropertyName = commandPropertyName,
                    CommandParameter = commandParameter ?? string.Empty
                });
            }
        }

        /// <summary>
        /// Removes every entry carrying the id, going through the static instance field and a
        /// snapshot list.
        /// </summary>
        public void RevokeNotify(string uniqueId)
        {
            foreach (var notification in _notificationManager.Notifications.ToList())
            {
                if (notification.UniqueId == uniqueId)
                {
                    _notificationManager.Notifications.Remove(notification);
                }
            }
        }

        public ICommand DismissAll { get; private set; }

        /// <summary>
        /// Marks every notification dismissed, then refreshes the view once so that all of them
        /// leave it together.
        /// </summary>
        private void OnDismissAll()
        {
            foreach (var notification in Notifications)
            {
                notification.IsDismissed = true;
            }
            ActiveNotifications.Refresh();
        }

        #region Serialize/Deserialize Methods
        /// <summary>
        /// Get the Notifications from the licensing webservice.
        /// </summary>
        /// <param name="serialCode">The serial or license code the notifications are requested for.</param>
        private void GetNotificationsForSerialAsync(string serialCode)
        {
            // Any exception raised while starting the request is swallowed, and the collection
            // stays as it is.
            try
            {
                JsonRestProxy.GetAsync<IEnumerable<Notification>>(string.Format(CultureInfo.InvariantCulture, "{0}/Notifications/Serial/{1}", "http://license4.licensing.example", serialCode), HandleNotificationServiceResponseAsync, null);
            }
            catch (Exception)
            {
            }
        }

        private object HandleNotificationServiceResponseAsync(Utility.Web.JsonRestProxy.AsyncResultWrapper<IEnumerable<Notification>> result)
        {
            // A failed request is ignored; only a successful result is merged.
            if (result.Exception == null)
            {
                HandleLicensingServiceResponse(result.Value);
            }
            return null;
        }

        /// <summary>
        /// Adds the Notifications returned from the webservice on the UI thread.
        /// </summary>
        private void HandleLicensingServiceResponse(IEnumerable<Notification> notifications)
        {
            if (notifications != null)
            {
                foreach (Notification n in notifications)
                {
                    // The per-iteration copy gives each lambda its own notification rather than
                    // the shared loop variable. Dispatcher.Invoke blocks the callback thread until
                    // the UI thread has merged the item, because the collection backs a view that
                    // has to be changed on its dispatcher thread.
                    Notification tempNotification = n;
                    Application.Current.Dispatcher.Invoke(new Action(() => Notify(tempNotification)));
                }
            }
        }

        /// <summary>
        /// Serializes the non session only Notifications to a JSON string.
        /// </summary>
        /// <returns>JSON serialized string of the Notifications that resides in this class with the exception of the session only Notifications.</returns>
        public string Serialize()
        {
            var serializer = new DataContractJsonSerializer(typeof(IEnumerable<Notification>));
            using (MemoryStream ms = new MemoryStream())
            {
                //only serialize the non session only notifications.
                serializer.WriteObject(ms, Notifications.Where(i => !i.SessionOnly));
                // Both ToArray calls return the written bytes, which are decoded as UTF-8, the
                // encoding DataContractJsonSerializer writes by default.
                var size = ms.ToArray();
                return Encoding.UTF8.GetString(ms.ToArray(), 0, size.Length);
            }
        }

        /// <summary>
        /// Deserializes a JSON string of Notifications and adds them to the Notifications.
        /// </summary>
        /// <param name="serialized">String containing Notification objects, serialized in JSON format.</param>
        public void Deserialize(string serialized)
        {
            var serializer = new DataContractJsonSerializer(typeof(IEnumerable<Notification>));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(serialized)))
            {
                // Entries pass through the same merge as service results, so an id that is already
                // present takes only the stored dismissed state.
                IEnumerable<Notification> deserializedNotifications = serializer.ReadObject(ms) as IEnumerable<Notification>;
                foreach (var notification in deserializedNotifications)
                {
                    Notify(notification);
                }
            }
        }
        #endregion Serialize/Deserialize Methods


        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged
    }
}
