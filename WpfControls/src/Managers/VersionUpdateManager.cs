/*
 * Checks a hosted XML list of product versions in the background and tells the user when a newer
 * version of the named product is out. A public CheckForUpdate overload records the icon source
 * and hands off to the private overload. That overload starts a BackgroundWorker, whose DoWork
 * handler fills the online-version properties from the XML. The completion handler then compares
 * versions and, if the update is newer, raises an event, posts a notification or shows a dialog,
 * as the action flags ask. One shared instance keeps the product name, action and icon between
 * these steps.
 */
namespace Ixvatro.Windows.Controls.Managers
{
    using Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors;
    using System.ComponentModel;
    using System;
    using Ixvatro.Windows.Controls.Dialogs.SoftwareUpdate;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Media.Imaging;
    using System.IO;
    using System.Xml;
    using System.Xml.XPath;
    using System.Windows.Media;
    using System.Windows;

    public class VersionUpdateManager
    {
        /// <summary>
        /// Used both as the default source of the local version and as the assembly passed to the
        /// notification manager.
        /// </summary>
        private Assembly _callingAssembly;
        private string _productName;
        private string _productIconResourceName;
        private Stream _productIconResourceStream;
        private VersionUpdateManagerAction _versionUpdateManagerAction;

        private const string CurrentVersionsUrl = "https://www.updates.example/download/CurrentVersions.xml";
        /// <summary>
        /// The first GetInstance call creates the shared instance, and later calls return it
        /// without creating another.
        /// </summary>
        private static VersionUpdateManager _cachedVersionUpdateManager;

        public event EventHandler UpdateCheckComplete;
        public event EventHandler NewVersionAvailable;

        public Version CurrentOnlineVersion { get; private set; }
        public string CurrentOnlineFriendlyVersion { get; private set; }
        public DateTime UpdatePublishDate { get; private set; }
        public string DownloadUrl { get; private set; }
        public string Subtitle { get; private set; }
        public string UpdateContent { get; private set; }
        public bool NotifyOnUpdates { get; set; }

        public static VersionUpdateManager GetInstance()
        {
            // Assembly.GetCallingAssembly is evaluated only on the first call, so every later
            // caller gets an instance bound to the first caller's assembly.
            return _cachedVersionUpdateManager ?? (_cachedVersionUpdateManager = new VersionUpdateManager(Assembly.GetCallingAssembly()));
        }

        private VersionUpdateManager(Assembly callingAssembly)
        {
            _callingAssembly = callingAssembly;
        }

        public void CheckForUpdate(string productName, Version currentLocalVersion, string productIconResourceName, VersionUpdateManagerAction versionUpdateManagerAction)
        {
            CheckForUpdate(productName, currentLocalVersion, productIconResourceName, versionUpdateManagerAction, true);
        }

        /// <summary>
        /// Without an explicit version, the local version is the bound assembly's version, which
        /// may differ from the current caller's.
        /// </summary>
        public void CheckForUpdate(string productName, string productIconResourceName, VersionUpdateManagerAction versionUpdateManagerAction, bool notifyOnUpdates)
        {
            CheckForUpdate(productName, _callingAssembly.GetName().Version, productIconResourceName, versionUpdateManagerAction, notifyOnUpdates);
        }

        public void CheckForUpdate(string productName, Version currentLocalVersion, string productIconResourceName, VersionUpdateManagerAction versionUpdateManagerAction, bool notifyOnUpdates)
        {
            // Only the name is assigned here. A stream from an earlier call stays set, but the
            // dialog uses the name whenever it is non-empty.
            _productIconResourceName = productIconResourceName;
            CheckForUpdate(productName, currentLocalVersion, versionUpdateManagerAction, notifyOnUpdates);
        }

        public void CheckForUpdate(string productName, Stream productIconResourceStream, VersionUpdateManagerAction versionUpdateManagerAction, bool notifyOnUpdates)
        {
            CheckForUpdate(productName, _callingAssembly.GetName().Version, productIconResourceStream, versionUpdateManagerAction, notifyOnUpdates);
        }

        public void CheckForUpdate(string productName, Version currentLocalVersion, Stream productIconResourceStream, VersionUpdateManagerAction versionUpdateManagerAction, bool notifyOnUpdates)
        {
            _productIconResourceStream = productIconResourceStream;
            CheckForUpdate(productName, currentLocalVersion, versionUpdateManagerAction, notifyOnUpdates);
        }

        private void CheckForUpdate(string productName, Version currentLocalVersion, VersionUpdateManagerAction versionUpdateManagerAction, bool notifyOnUpdates)
        {
            NotifyOnUpdates = notifyOnUpdates;
            // When notifyOnUpdates is false nothing else runs, so UpdateCheckComplete is not
            // raised for this call.
            if (NotifyOnUpdates)
            {
                _productName = productName;
                _versionUpdateManagerAction = versionUpdateManagerAction;
                var bw = new BackgroundWorker();
                bw.DoWork += OnDoWork;
                bw.RunWorkerCompleted += OnRunWorkerCompleted;
                // The local version travels as the worker argument. When started from a UI thread,
                // the completion handler returns to that thread, which the dialog needs.
                bw.RunWorkerAsync(currentLocalVersion);
            }
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            // Echoing the argument into Result lets the completion handler compare against the
            // local version without storing it in a field.
            e.Result = e.Argument;
            GetCurrentVersion();
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var localVersion = e.Result as Version;
            if (localVersion != null && CurrentOnlineVersion != null && UpdatePublishDate != DateTime.MinValue && localVersion < CurrentOnlineVersion && DownloadUrl != null)
            {
                NotifyUserOfUpdate();
            }

            // Raised after any notification step, so a dialog has already closed when listeners
            // run.
            if (UpdateCheckComplete != null) UpdateCheckComplete(this, new EventArgs());
        }

        /// <summary>
        /// Runs on the worker thread and writes the public properties directly. Values from an
        /// earlier check on the shared instance are not cleared first.
        /// </summary>
        private void GetCurrentVersion()
        {
            try
            {
                var origDoc = new XPathDocument(new XmlTextReader(CurrentVersionsUrl) { DtdProcessing = DtdProcessing.Prohibit });
                var nav = origDoc.CreateNavigator();
                // When several nodes match, each loop keeps the last value.
                XPathExpression expr = nav.Compile("/Products/Product[@Name='" + _productName + "']/Version");
                var nodes = nav.Select(expr);
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        // A malformed version string throws, and the catch below then skips every
                        // later read, leaving the publish date unset so no notification follows.
                        CurrentOnlineVersion = new Version(nodes.Current.Value);
                    }
                }

                XPathExpression expr2 = nav.Compile("/Products/Product[@Name='" + _productName + "']/FriendlyVersion");
                nodes = nav.Select(expr2);
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        CurrentOnlineFriendlyVersion = nodes.Current.Value;
                    }
                }

                XPathExpression expr3 = nav.Compile("/Products/Product[@Name='" + _productName + "']/URL");
                nodes = nav.Select(expr3);
                while (nodes.MoveNext())
                {
                    // Only an https address is taken, as it is opened for the user to download from.
                    Uri downloadUri;
                    if (nodes.Current != null && Uri.TryCreate(nodes.Current.Value, UriKind.Absolute, out downloadUri) && downloadUri.Scheme == Uri.UriSchemeHttps)
                    {
                        DownloadUrl = nodes.Current.Value;
                    }
                }

                XPathExpression expr4 = nav.Compile("/Products/Product[@Name='" + _productName + "']/Subtitle");
                nodes = nav.Select(expr4);
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        Subtitle = nodes.Current.Value;
                    }
                }

                XPathExpression expr5 = nav.Compile("/Products/Product[@Name='" + _productName + "']/Content");
                nodes = nav.Select(expr5);
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        UpdateContent = nodes.Current.Value;
                    }
                }

                XPathExpression expr6 = nav.Compile("/Products/Product[@Name='" + _productName + "']/PublishDate");
                nodes = nav.Select(expr6);
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        // Parsed with the invariant culture, so the date text is read the same way
                        // on any machine. It is read last, so any earlier failure leaves it at
                        // MinValue.
                        UpdatePublishDate = DateTime.Parse(nodes.Current.Value, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The action is a set of flags, and each set flag acts in turn: event first, then
        /// notification, then dialog.
        /// </summary>
        private void NotifyUserOfUpdate()
        {
            if ((_versionUpdateManagerAction & VersionUpdateManagerAction.Event) == VersionUpdateManagerAction.Event)
            {
                if (NewVersionAvailable != null) NewVersionAvailable(this, new EventArgs());
            }

            if ((_versionUpdateManagerAction & VersionUpdateManagerAction.Notification) == VersionUpdateManagerAction.Notification)
            {
                RegisterNotification();
            }

            if ((_versionUpdateManagerAction & VersionUpdateManagerAction.Dialog) == VersionUpdateManagerAction.Dialog)
            {
                LaunchSoftwareUpdateDialog();
            }
        }

        public void RegisterNotification()
        {
            var uniqueId = _productName + "VersionAvailable_" + CurrentOnlineVersion.ToString(2);
            var subtitle = _productName + " " + CurrentOnlineFriendlyVersion + " is now available";
            var expirationDateTime = DateTime.Now.AddMonths(1);
            // The command type name is derived from the product name, so the calling product has
            // to provide a type at that name with the named property. The download URL is passed
            // as the command's argument.
            var commandClassName = "Ixvatro." + _productName + ".Commands.GenericCommands";
            var commandPropertyName = "OpenUrlInBrowser";

            NotificationManager.GetInstance().Notify(uniqueId, NotificationImportance.Critical, subtitle, Subtitle, false, expirationDateTime, _callingAssembly, commandClassName, commandPropertyName, DownloadUrl);
        }

        public void LaunchSoftwareUpdateDialog()
        {
            SoftwareUpdateDialog softwareUpdateDialog = new SoftwareUpdateDialog();
            softwareUpdateDialog.ProductName = _productName;
            if (!String.IsNullOrEmpty(_productIconResourceName))
            {
                // A missing resource gives a null icon, and a resource that is not an ImageSource
                // throws on the cast.
                softwareUpdateDialog.ProductIcon = (ImageSource)Application.Current.TryFindResource(_productIconResourceName);
            }
            else
            {
                if (_productIconResourceStream != null)
                {
                    var imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    imageSource.StreamSource = _productIconResourceStream;
                    // OnLoad reads the whole stream during EndInit, so the bitmap no longer
                    // depends on the stream afterwards. Freezing then makes it read-only.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.EndInit();
                    Freezable freezable = imageSource as Freezable;
                    if (freezable != null)
                    {
                        freezable.Freeze();
                    }
                    softwareUpdateDialog.ProductIcon = imageSource;
                }
            }
            softwareUpdateDialog.NewVersion = CurrentOnlineFriendlyVersion;
            softwareUpdateDialog.Subtitle = Subtitle;
            softwareUpdateDialog.UpdateContent = UpdateContent;
            // The box starts checked, and whatever the user leaves it at is copied back to
            // NotifyOnUpdates once the dialog closes.
            softwareUpdateDialog.NotifyOnUpdates = true;

            // A null dialog result counts as false, so only an explicit true opens the download
            // URL.
            if (softwareUpdateDialog.ShowDialog().GetValueOrDefault())
            {
                UriNavigateBehavior.UriNavigate(DownloadUrl);
            }
            NotifyOnUpdates = softwareUpdateDialog.NotifyOnUpdates;
        }
    }
}
