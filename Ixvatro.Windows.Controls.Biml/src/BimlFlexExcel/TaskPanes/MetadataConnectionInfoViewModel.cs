/*
 * Backs a pane that edits a SQL Server metadata connection: server, database, authentication,
 * credentials, customer, version, bundle path and display flags. Most connection properties write
 * through to the injected settings provider when set. When the provider raises SettingChanged,
 * they are reloaded from it. Three background workers fill the database, customer and version
 * lists, and they chain: a new Database starts a customer refresh, and a new Customer starts a
 * version refresh, unless the value came from a reload. Helpers also parse a connection string
 * into the fields and build one back from them.
 */
using ActiproSoftware.Windows.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ixvatro.Biml.Extensions.Database.SqlServerAuthentication;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Windows.Controls.Command;
using Ixvatro.Windows.Controls.Dialogs;
using Ixvatro.Windows.Controls.ViewModel;
using System.Windows.Interactivity;
using Ixvatro.Windows.Controls.Biml.MetadataConnection;
using Microsoft.Data.SqlClient;

namespace BimlFlexExcel.TaskPanes
{
    /// <summary>
    /// Nearly every setter compares before it stores, so assigning the current value neither writes
    /// to the provider nor raises PropertyChanged.
    /// </summary>
    public class MetadataConnectionInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The flags decide which optional controls the pane shows. basePath anchors relative
        /// bundle paths in HasBundlePathChanged, and bundleManager may be null, in which case
        /// bundle updates only track the path locally.
        /// </summary>
        public MetadataConnectionInfoViewModel(IMetadataConnectionSettingsProvider settingsProvider,
                                               IBundleManager bundleManager,
                                               string basePath,
                                               bool showBundlePath,
                                               bool showExcludeCheckboxes)
            : base(null)
        {
            _showBundlePath = showBundlePath;

            _showExcludeCheckboxes = showExcludeCheckboxes;
            // Quick-parse is offered exactly when the exclude checkboxes are not, so at
            // construction only one of the two is visible; the public setters can change either
            // later.
            _showIsQuickParse = !showExcludeCheckboxes;

            _settingsProvider = settingsProvider;
            _bundleManager = bundleManager;
            _basePath = basePath;

            // Each list has a start command and a cancel command that share one BackgroundWorker
            // field per list.
            UpdateDatabasesOnServer = new DelegateCommand(OnUpdateDatabasesOnServer);
            CancelUpdatingDatabasesOnServer = new DelegateCommand(OnCancelUpdatingDatabasesOnServer);
            DatabasesOnServer = new ObservableCollection<string>();

            UpdateCustomersOnServer = new DelegateCommand(OnUpdateCustomersOnServer);
            CancelUpdatingCustomersOnServer = new DelegateCommand(OnCancelUpdatingCustomersOnServer);
            CustomersOnServer = new ObservableCollection<CustomerObject>();

            CreateNewCustomer = new DelegateCommand(OnCreateNewCustomer);

            UpdateVersionsOnServer = new DelegateCommand(OnUpdateVersionsOnServer);
            CancelUpdatingVersionsOnServer = new DelegateCommand(OnCancelUpdatingVersionsOnServer);
            VersionsOnServer = new ObservableCollection<string>();

            UpdateBundlePath = new DelegateCommand(OnUpdateBundlePath);

            // GetConnectionString writes with the first entry of each list, and with the third
            // authentication key for Azure AD modes; LoadValuesFromConnectionString reads with the
            // whole list.
            ServerKeys = new[] { "Data Source", "Server" };
            UserNameKeys = new[] { "User ID", "Uid" };
            PasswordKeys = new[] { "Password", "Pwd" };
            DatabaseKeys = new[] { "Initial Catalog", "Database" };
            AuthenticationKeys = new[] { "Integrated Security", "Trusted_Connection", "Authentication" };

            _licenseKey = LicensedFeatureManager.GetInstance().LicenseKey;
            // License changes only re-announce IsMetadataLocked so bindings re-read it.
            _licenseKey.PropertyChanged += LicenseKey_OnPropertyChanged;

            // Loads every field through its property setter before the SettingChanged subscription
            // exists, so the initial load is not echoed back through the change handler.
            ReloadFields();

            if (_settingsProvider == null) return;
            // From here on, edits made elsewhere to the shared settings reach this view model
            // through SettingsProviderOnSettingChanged.
            _settingsProvider.SettingChanged += SettingsProviderOnSettingChanged;
        }

        private IMetadataConnectionSettingsProvider _settingsProvider;
        private IBundleManager _bundleManager;
        private string _basePath;

        private LicenseKey _licenseKey;
        /// <summary>
        /// Set only while ReloadDatabase runs, so the Database setter skips its automatic customer
        /// refresh for values that came from the provider.
        /// </summary>
        private bool _isInReloadDatabase;
        /// <summary>
        /// Same guard for ReloadCustomer, stopping the Customer setter from starting a version
        /// refresh during a reload.
        /// </summary>
        private bool _isInReloadCustomer;


        // Metadata Out of Date
        public DateTime LastSettingChange
        {
            get { return _lastSettingChange; }
            set
            {
                if (_lastSettingChange == value) return;

                _lastSettingChange = value;

                // IsMetadataOutOfDate is derived from both timestamps, so each timestamp setter
                // raises it as well.
                OnPropertyChanged("LastSettingChange");
                OnPropertyChanged("IsMetadataOutOfDate");
            }
        }

        public DateTime LastMetadataRefresh
        {
            get { return _lastMetadataRefresh; }
            set
            {
                if (_lastMetadataRefresh == value) return;

                _lastMetadataRefresh = value;

                OnPropertyChanged("LastMetadataRefresh");
                OnPropertyChanged("IsMetadataOutOfDate");
            }
        }

        private DateTime _lastSettingChange;
        private DateTime _lastMetadataRefresh;

        /// <summary>
        /// Stays false until a refresh time has been recorded, because the default is
        /// DateTime.MinValue. With a refresh at 10:00 and a setting change at 10:05 it is true;
        /// recording a refresh at 10:06 makes it false again.
        /// </summary>
        public bool IsMetadataOutOfDate => LastMetadataRefresh > DateTime.MinValue && LastSettingChange > LastMetadataRefresh;

        public bool ShowMetadataOutOfDateNotification { get; set; }

        public string MetadataOutOfDateMessage { get; set; }

        /// <summary>
        /// Nothing in this class assigns the command, so it is whatever the owner sets.
        /// </summary>
        public ICommand RefreshMetadataCommand { get; set; }


        private void LicenseKey_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only re-raises the property; its value does not depend on the key.
            OnPropertyChanged("IsMetadataLocked");
        }

        /// <summary>
        /// Database is loaded before Customer and Customer before Version, each through its setter.
        /// Any value that differs from the cached one is written back to the provider with Set.
        /// Because of the reload guards, no list refresh starts here.
        /// </summary>
        public void ReloadFields()
        {
            ReloadServer();
            ReloadDatabase();
            ReloadProvider();
            ReloadUserName();
            ReloadPassword();
            ReloadSqlAuthenticationType();
            ReloadRememberPassword();
            ReloadCustomer();
            ReloadVersion();
            ReloadIsUserConnectionMode();
            ReloadIsUserMode();
            ReloadIsQuickParse();
            ReloadShowDeleted();
            ReloadShowExcluded();
        }

        private void ReloadServer()
        {
            // The setting is cast to String, so the provider must return a string or null for this
            // name.
            Server = (String)_settingsProvider.Get("Server");
        }

        private void ReloadDatabase()
        {
            _isInReloadDatabase = true;
            // The guard stays set only for this assignment, so a refresh started by a user edit
            // afterwards is unaffected.
            Database = (String)_settingsProvider.Get("Database");
            _isInReloadDatabase = false;
        }

        private void ReloadProvider()
        {
            Provider = (String)_settingsProvider.Get("Provider");
        }

        private void ReloadUserName()
        {
            UserName = (String)_settingsProvider.Get("UserId");
        }

        private void ReloadPassword()
        {
            Password = (String)_settingsProvider.Get("Password");
        }

        private void ReloadSqlAuthenticationType()
        {
            SqlServerAuthenticationType usesTrustedConnection;
            // Enum.TryParse returns false for null or unknown text and leaves the variable at the
            // enum's default value, which is then assigned.
            Enum.TryParse((String)_settingsProvider.Get("Authentication"), out usesTrustedConnection);
            Authentication = usesTrustedConnection;
        }

        private void ReloadRememberPassword()
        {
            // Unlike the other flags, a missing or non-boolean value resets RememberPassword to
            // false instead of keeping the current value.
            var remember = _settingsProvider.Get("RememberPassword");

            if (remember is bool)
            {
                RememberPassword = (bool)remember;
            }
            else
            {
                RememberPassword = false;
            }
        }

        private void ReloadCustomer()
        {
            _isInReloadCustomer = true;
            // Customer receives the stored UID text, not a label picked from CustomersOnServer.
            // The setter stores CustomerUid again only if some loaded customer's label equals that
            // text.
            Customer = (String)_settingsProvider.Get("CustomerUid");
            _isInReloadCustomer = false;
        }

        private void ReloadVersion()
        {
            Version = (String)_settingsProvider.Get("Version");
        }

        private void ReloadIsUserConnectionMode()
        {
            // A missing or non-boolean setting leaves the current value unchanged; the same
            // pattern is used for the remaining flags.
            var isUserConnectionMode = _settingsProvider.Get("IsUserConnectionMode");
            if (isUserConnectionMode is bool)
            {
                IsUserConnectionMode = (bool)isUserConnectionMode;
            }
        }

        private void ReloadIsUserMode()
        {
            var isUserMode = _settingsProvider.Get("IsUserMode");
            if (isUserMode is bool)
            {
                IsUserMode = (bool)isUserMode;
            }
        }

        private void ReloadIsQuickParse()
        {
            var isQuickParse = _settingsProvider.Get("IsQuickParse");
            if (isQuickParse is bool)
            {
                IsQuickParse = (bool)isQuickParse;
            }
        }

        private void ReloadShowDeleted()
        {
            var showDeleted = _settingsProvider.Get("ShowDeleted");
            if (showDeleted is bool)
            {
                ShowDeleted = (bool)showDeleted;
            }
        }

        private void ReloadShowExcluded()
        {
            var showExcluded = _settingsProvider.Get("ShowExcluded");
            if (showExcluded is bool)
            {
                ShowExcluded = (bool)showExcluded;
            }
        }

        /// <summary>
        /// Reacts to a change made to the shared settings. CustomerUid and UserId are stored under
        /// names that differ from the bound properties, so the handler raises Customer or UserName
        /// itself before reloading. Every other name matches its property, so it is reloaded and
        /// then raised under its own name. Unlisted names, such as BundlePath, are only raised.
        /// Every call stamps LastSettingChange, which marks the metadata out of date once a refresh
        /// time exists.
        /// </summary>
        private void SettingsProviderOnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CustomerUid")
            {
                OnPropertyChanged("Customer");
                // ReloadCustomer runs with its guard set, so an outside change to the customer
                // does not start a version refresh here.
                ReloadCustomer();
            }
            else if (e.PropertyName == "UserId")
            {
                OnPropertyChanged("UserName");
                ReloadUserName();
            }
            else
            {
                if (e.PropertyName == "Server")
                {
                    ReloadServer();
                }
                else if (e.PropertyName == "Database")
                {
                    ReloadDatabase();
                }
                else if (e.PropertyName == "Provider")
                {
                    ReloadProvider();
                }
                else if (e.PropertyName == "Password")
                {
                    ReloadPassword();
                }
                else if (e.PropertyName == "Authentication")
                {
                    ReloadSqlAuthenticationType();
                }
                else if (e.PropertyName == "RememberPassword")
                {
                    ReloadRememberPassword();
                }
                else if (e.PropertyName == "Version")
                {
                    ReloadVersion();
                }
                else if (e.PropertyName == "IsUserConnectionMode")
                {
                    ReloadIsUserConnectionMode();
                }
                else if (e.PropertyName == "IsUserMode")
                {
                    ReloadIsUserMode();
                }
                else if (e.PropertyName == "ShowDeleted")
                {
                    ReloadShowDeleted();
                }
                else if (e.PropertyName == "ShowExcluded")
                {
                    ReloadShowExcluded();
                }
                else if (e.PropertyName == "IsQuickParse")
                {
                    ReloadIsQuickParse();
                }

                // Raised after the reload, so listeners read the value that was just reloaded.
                OnPropertyChanged(e.PropertyName);
            }
            // Stamped for every notification, including names this handler does not reload.
            LastSettingChange = DateTime.Now;
        }

        private bool _showBundlePath;
        public bool ShowBundlePath
        {
            get
            {
                // Fixed from the constructor argument unless a binding sets it.
                return _showBundlePath;
            }
            set
            {
                if (_showBundlePath != value)
                {
                    _showBundlePath = value;
                    OnPropertyChanged("ShowBundlePath");
                }
            }
        }

        private bool _showExcludeCheckboxes;
        public bool ShowExcludeCheckboxes
        {
            get
            {
                return _showExcludeCheckboxes;
            }
            set
            {
                if (_showExcludeCheckboxes != value)
                {
                    _showExcludeCheckboxes = value;
                    OnPropertyChanged("ShowExcludeCheckboxes");
                }
            }
        }

        private bool _showIsQuickParse;
        public bool ShowIsQuickParse
        {
            get
            {
                return _showIsQuickParse;
            }
            set
            {
                if (_showIsQuickParse != value)
                {
                    _showIsQuickParse = value;
                    OnPropertyChanged("ShowIsQuickParse");
                }
            }
        }


        /// <summary>
        /// Constant, so the license notification wired up in the constructor never changes what a
        /// binding reads.
        /// </summary>
        public bool IsMetadataLocked => false;

        private string _provider;

        public string Provider
        {
            get { return _provider; }
            set
            {
                if (_provider != value)
                {
                    _provider = value;
                    _settingsProvider.Set("Provider", value);
                    OnPropertyChanged("Provider");
                    // IsProviderInstalled is announced with Provider so bindings on it re-evaluate
                    // when the provider text changes.
                    OnPropertyChanged("IsProviderInstalled");
                }
            }
        }

        private string _server;

        public String Server
        {
            get { return _server; }
            set
            {
                if (_server != value)
                {
                    _server = value;
                    _settingsProvider.Set("Server", value);
                    OnPropertyChanged("Server");
                }
            }
        }

        private string _database;

        public String Database
        {
            get { return _database; }
            set
            {
                if (_database != value)
                {
                    _database = value;
                    // The value is written to the provider before the customer refresh starts, so
                    // that refresh builds its connection string after the new database is stored.
                    _settingsProvider.Set("Database", value);

                    OnPropertyChanged("Database");

                    // A user edit or LoadValuesFromConnectionString triggers a customer list
                    // reload. A reload from settings does not, because ReloadDatabase sets the
                    // guard.
                    if (!_isInReloadDatabase)
                    {
                        OnUpdateCustomersOnServer();
                    }
                }
            }
        }

        private SqlServerAuthenticationType _authentication;

        public SqlServerAuthenticationType Authentication
        {
            get { return _authentication; }
            set
            {
                if (_authentication != value)
                {
                    _authentication = value;
                    // The enum value itself is handed to Set, while ReloadSqlAuthenticationType
                    // reads the setting back with a String cast and Enum.TryParse.
                    _settingsProvider.Set("Authentication", value);

                    OnPropertyChanged("Authentication");
                    // Both rendered credentials depend on the authentication type, so they are
                    // re-announced here as well as from their own setters.
                    OnPropertyChanged("RenderedUserName");
                    OnPropertyChanged("RenderedPassword");
                }
            }
        }

        public IEnumerable<SqlServerAuthenticationType> SqlServerAuthenticationValues
        {
            // Lists every member of the enum in declaration order, for a selection control.
            get { return Enum.GetValues(typeof(SqlServerAuthenticationType)).Cast<SqlServerAuthenticationType>(); }
        }

        private string _userName;

        /// <summary>
        /// The user name will only be rendered into a build if Authentication is SQL or Azure AD with username/password.
        /// </summary>
        public string RenderedUserName
        {
            get
            {
                // Windows and AAD integrated sign-in return null. AAD interactive (multi-factor)
                // still returns the user name, unlike RenderedPassword. The setter always forwards
                // to UserName whatever the mode.
                if (_authentication == SqlServerAuthenticationType.WindowsAuthentication ||
                    _authentication == SqlServerAuthenticationType.AadIntegratedAuthentication)
                {
                    return null;
                }
                else
                {
                    return _userName;
                }
            }
            set
            {
                UserName = value;
            }
        }

        private string _password;

        /// <summary>
        /// The password will only be rendered into a build if Authentication is SQL or Azure AD with username/password.
        /// </summary>
        public string RenderedPassword
        {
            get
            {
                // Null for Windows, AAD integrated and AAD interactive sign-in, so a password is
                // returned only for SQL Server and AAD password authentication.
                if (_authentication == SqlServerAuthenticationType.WindowsAuthentication ||
                    _authentication == SqlServerAuthenticationType.AadIntegratedAuthentication ||
                    _authentication == SqlServerAuthenticationType.AadMultiFactorAuthentication)
                {
                    return null;
                }
                else
                {
                    return _password;
                }
            }
            set
            {
                // Writing through Password stores the value and raises both Password and
                // RenderedPassword.
                Password = value;
            }
        }

        public String UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;

                    // The setting name is UserId, matching the special case in
                    // SettingsProviderOnSettingChanged.
                    _settingsProvider.Set("UserId", value);

                    OnPropertyChanged("UserName");
                    OnPropertyChanged("RenderedUserName");
                }
            }
        }

        public String Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;

                    // Stored with Set whatever RememberPassword says; RememberPassword only
                    // decides whether GetConnectionString includes it.
                    _settingsProvider.Set("Password", value);

                    OnPropertyChanged("Password");
                    OnPropertyChanged("RenderedPassword");
                }
            }
        }

        private bool _rememberPassword;

        public bool RememberPassword
        {
            get { return _rememberPassword; }
            set
            {
                if (_rememberPassword != value)
                {
                    _rememberPassword = value;
                    _settingsProvider.Set("RememberPassword", value);

                    OnPropertyChanged("RememberPassword");
                }
            }
        }

        private string _customer;

        public String Customer
        {
            get { return _customer; }
            set
            {
                // The field holds the label text. Only a label that matches a loaded
                // CustomerObject updates the CustomerUid setting.
                if (_customer != value)
                {
                    _customer = value;

                    // The loop does not stop at the first match, so with duplicate labels the last
                    // matching customer's GUID is the one stored. When nothing matches, including
                    // null, CustomerUid keeps its previous value.
                    foreach (var customer in CustomersOnServer)
                    {
                        if (value == customer.CustomerLabel)
                        {
                            _settingsProvider.Set("CustomerUid", customer.CustomerGuid.ToString());
                        }
                    }

                    OnPropertyChanged("Customer");

                    if (!_isInReloadCustomer)
                    {
                        // Any non-reload change, including the auto-selection and clearing done in
                        // the customer completion handler, starts a version refresh. For a blank
                        // customer that refresh clears Version.
                        OnUpdateVersionsOnServer();
                    }

                }
            }
        }

        private string _version;
        public String Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    _settingsProvider.Set("Version", value);
                    OnPropertyChanged("Version");
                }
            }
        }

        private bool _isUserConnectionMode;
        public bool IsUserConnectionMode
        {
            get { return _isUserConnectionMode; }
            set
            {
                if (_isUserConnectionMode != value)
                {
                    _isUserConnectionMode = value;
                    _settingsProvider.Set("IsUserConnectionMode", value);

                    OnPropertyChanged("IsUserConnectionMode");
                }
            }
        }

        private bool _isUserMode;
        public bool IsUserMode
        {
            get { return _isUserMode; }
            set
            {
                if (_isUserMode != value)
                {
                    _isUserMode = value;
                    _settingsProvider.Set("IsUserMode", value);

                    OnPropertyChanged("IsUserMode");
                }
            }
        }

        private bool _isQuickParse;
        public bool IsQuickParse
        {
            get { return _isQuickParse; }
            set
            {
                if (_isQuickParse != value)
                {
                    _isQuickParse = value;
                    _settingsProvider.Set("IsQuickParse", value);

                    OnPropertyChanged("IsQuickParse");
                }
            }
        }

        private bool _showDeleted;
        public bool ShowDeleted
        {
            get { return _showDeleted; }
            set
            {
                if (_showDeleted != value)
                {
                    _showDeleted = value;
                    _settingsProvider.Set("ShowDeleted", value);

                    OnPropertyChanged("ShowDeleted");
                }
            }
        }

        private bool _showExcluded;
        public bool ShowExcluded
        {
            get { return _showExcluded; }
            set
            {
                if (_showExcluded != value)
                {
                    _showExcluded = value;
                    _settingsProvider.Set("ShowExcluded", value);

                    OnPropertyChanged("ShowExcluded");
                }
            }
        }

        private string _bundlePath;

        public String BundlePath
        {
            get { return _bundlePath; }
            set
            {
                if (_bundlePath != value)
                {
                    // BundlePath is not part of ReloadFields; it only changes through this setter.
                    _bundlePath = value;
                    // Announced before the setting is written; the getter evaluates the new path
                    // whenever a binding reads it.
                    OnPropertyChanged("HasBundlePathChanged");
                    _settingsProvider.Set("BundlePath", value);

                    OnPropertyChanged("BundlePath");
                }
            }
        }

        /// <summary>
        /// The path last applied through OnUpdateBundlePath; null until that runs.
        /// </summary>
        private string _originalBundlePath;

        public bool HasBundlePathChanged
        {
            get
            {
                // Reading this property also updates the bundle manager's warning flag, so each
                // read re-validates the path.
                if (_originalBundlePath != BundlePath)
                {
                    // Relative bundle paths are resolved against the directory that contains
                    // _basePath.
                    string bimlPath = Path.GetDirectoryName(_basePath);
                    var reporter = new ValidationReporter();
                    // Only the reporter is inspected afterwards; true means the changed path
                    // resolved without errors, and a path that fails to resolve reports no change.
                    PathResolver.GetAmbiguousFilePath("None", bimlPath, null, null, BundlePath, reporter);
                    if (_bundleManager != null)
                    {
                        _bundleManager.HasNewBundleNotAppliedWarning = !reporter.HasErrors;
                    }
                    return !reporter.HasErrors;
                }
                else
                {
                    if (_bundleManager != null)
                    {
                        // Once the path matches the applied one, the warning is cleared.
                        _bundleManager.HasNewBundleNotAppliedWarning = false;
                    }
                    return false;
                }
            }
        }

        // Keys for connection string that can vary. These are the keys in priority order.
        protected IList<string> ServerKeys { get; set; }

        protected IList<string> UserNameKeys { get; set; }

        protected IList<string> PasswordKeys { get; set; }

        protected IList<string> DatabaseKeys { get; set; }

        protected IList<string> AuthenticationKeys { get; set; }

        public ObservableCollection<string> DatabasesOnServer { get; private set; }

        private bool _isUpdatingDatabasesOnServer;
        /// <summary>
        /// Replaced on every refresh, and read by both the completion handler and the cancel
        /// command.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _updateDatabasesOnServerBackgroundWorker;

        public bool IsUpdatingDatabasesOnServer
        {
            get { return _isUpdatingDatabasesOnServer; }
            set
            {
                if (_isUpdatingDatabasesOnServer != value)
                {
                    _isUpdatingDatabasesOnServer = value;
                    OnPropertyChanged("IsUpdatingDatabasesOnServer");
                }
            }
        }

        public ICommand UpdateDatabasesOnServer { get; private set; }

        /// <summary>
        /// Creates a fresh worker on each call. The database list is fetched with
        /// GetConnectionString(true), while the customer and version lists use false.
        /// </summary>
        private void OnUpdateDatabasesOnServer()
        {
            IsUpdatingDatabasesOnServer = true;

            _updateDatabasesOnServerBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            _updateDatabasesOnServerBackgroundWorker.WorkerSupportsCancellation = true;
            _updateDatabasesOnServerBackgroundWorker.DoWork += UpdateDatabasesOnServerBackgroundWorker_DoWork;
            _updateDatabasesOnServerBackgroundWorker.RunWorkerCompleted += UpdateDatabasesOnServerBackgroundWorker_RunCompleted;
            // The connection string is read here on the calling thread and passed as the argument,
            // so DoWork does not touch the provider for it.
            _updateDatabasesOnServerBackgroundWorker.RunWorkerAsync(_settingsProvider.GetConnectionString(true));
        }

        /// <summary>
        /// Runs on a worker thread. A failure is returned as the Result instead of being thrown, so
        /// the completion handler, which BackgroundWorker raises on the creating context, can show
        /// it in a dialog.
        /// </summary>
        private void UpdateDatabasesOnServerBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = GetDatabaseList(e.Argument as string);
            }
            catch (Exception exception)
            {
                e.Result = exception;
            }
        }

        private void UpdateDatabasesOnServerBackgroundWorker_RunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // CancelAsync only sets CancellationPending, and DoWork never checks it. A cancelled
            // query therefore runs to its end, and its result is dropped here. The handler reads
            // the worker through the field, so it checks the newest worker's flag.
            if (e.Cancelled == false && _updateDatabasesOnServerBackgroundWorker.CancellationPending == false)
            { // The Operation was not Cancelled
                if (e.Result is IEnumerable<string>)
                {
                    DatabasesOnServer.Clear();
                    // Clear then AddRange replaces the whole list, leaving the chosen Database
                    // text untouched even if it is no longer listed.
                    DatabasesOnServer.AddRange(e.Result as IEnumerable<string>);
                }
                else if (e.Result is Exception)
                {
                    Exception exception = (Exception)e.Result;
                    ModernConfirmationDialog.Show("Unable to retrieve the list of databases: " + Environment.NewLine + exception.Message, "Unable to list databases", ConfirmationDialogType.Ok);
                }
            }
            // Cleared on every path, including a failure or cancellation.
            IsUpdatingDatabasesOnServer = false;
        }

        public ICommand CancelUpdatingDatabasesOnServer { get; private set; }

        /// <summary>
        /// Resets the busy flag at once, without waiting for the worker to finish.
        /// </summary>
        private void OnCancelUpdatingDatabasesOnServer()
        {
            if (_updateDatabasesOnServerBackgroundWorker != null)
            {
                _updateDatabasesOnServerBackgroundWorker.CancelAsync();
                IsUpdatingDatabasesOnServer = false;
            }
        }

        /// <summary>
        /// Returns the server's database names in ascending order. The database keys are removed
        /// first, so the connection opens without selecting a database. GetSchema fills a DataTable
        /// before the connection is disposed, so the lazily ordered sequence can still be
        /// enumerated afterwards. A null connection string gives an empty list.
        /// </summary>
        public IEnumerable<string> GetDatabaseList(string connectionString)
        {
            if (connectionString != null)
            {
                connectionString = DatabaseHelpers.StripProvider(connectionString);
                string databaseFreeConnectionString = GetDatabaseFreeConnectionString(connectionString, DatabaseKeys);
                if (databaseFreeConnectionString != null)
                {
                    using (SqlConnection sqlConnection = new SqlConnection(databaseFreeConnectionString))
                    {
                        sqlConnection.Open();

                        // The first column of each schema row holds the database name.
                        return sqlConnection.GetSchema("Databases")
                                            .Rows.OfType<DataRow>()
                                            .Select(i => i[0].ToString())
                                            .OrderBy(o => o);
                    }
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns the connection string without the given database keys. If building fails
        /// partway, for example on a malformed string, whatever the out variable holds is returned,
        /// which is the input unless the call had already assigned it.
        /// </summary>
        protected string GetDatabaseFreeConnectionString(string connectionString, IEnumerable<string> databaseKeys)
        {
            string databaseFreeConnectionString = connectionString;
            try
            {
                new DbConnectionStringBuilder() { ConnectionString = connectionString }.GetAndClearConnectionStringValue(databaseKeys, out databaseFreeConnectionString);
            }
            catch (Exception)
            {
                // Do nothing, this is expected with incomplete connection strings
            }

            return databaseFreeConnectionString;
        }

        public ObservableCollection<CustomerObject> CustomersOnServer { get; private set; }

        private bool _isUpdatingCustomersOnServer;
        /// <summary>
        /// Same lifecycle as the database worker: replaced on each refresh and read by the
        /// completion handler and the cancel command.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _updateCustomersOnServerBackgroundWorker;

        public bool IsUpdatingCustomersOnServer
        {
            get { return _isUpdatingCustomersOnServer; }
            set
            {
                if (_isUpdatingCustomersOnServer != value)
                {
                    _isUpdatingCustomersOnServer = value;
                    OnPropertyChanged("IsUpdatingCustomersOnServer");
                }
            }
        }

        public ICommand UpdateCustomersOnServer { get; private set; }

        private void OnUpdateCustomersOnServer()
        {
            IsUpdatingCustomersOnServer = true;

            _updateCustomersOnServerBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            _updateCustomersOnServerBackgroundWorker.WorkerSupportsCancellation = true;
            _updateCustomersOnServerBackgroundWorker.DoWork += UpdateCustomersOnServerBackgroundWorker_DoWork;
            _updateCustomersOnServerBackgroundWorker.RunWorkerCompleted += UpdateCustomersOnServerBackgroundWorker_RunCompleted;
            // Unlike the database list, this uses the full connection string, since customers are
            // read from tables in the selected database.
            _updateCustomersOnServerBackgroundWorker.RunWorkerAsync(_settingsProvider.GetConnectionString(false));
        }

        private void UpdateCustomersOnServerBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // ShowDeleted is read on the worker thread when the job runs.
                var customers = GetCustomerList(_settingsProvider, e.Argument as string, ShowDeleted);

                // A null list leaves Result null, so the completion handler neither replaces the
                // list nor shows an error.
                if (customers != null)
                {
                    e.Result = customers;
                }

            }
            catch (Exception exception)
            {
                e.Result = exception;
            }
        }

        /// <summary>
        /// Reads active customers from [app].[Customers]. It opens one connection, reads the
        /// visibility setting, then queries the customers. Any failure ends in the fallback below,
        /// which returns an empty list or null.
        /// </summary>
        public static IEnumerable<CustomerObject> GetCustomerList(IMetadataConnectionSettingsProvider settingsProvider, string connectionString, bool showDeleted)
        {
            string secureCustomerVisibility = null;

            try
            {
                connectionString = DatabaseHelpers.StripProvider(connectionString);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();

                    try
                    {
                        using (SqlCommand sqlCommand = new SqlCommand(
                           "SELECT TOP 1 [Value] " +
                           "FROM [meta].[BimlFlexSettings] " +
                           "WHERE [Name] = 'BimlFlexExcel.CustomerVisibility'", sqlConnection))
                        {
                            // A missing row or non-string value gives null, so visibility stays
                            // null.
                            var result = sqlCommand.ExecuteScalar() as string;

                            // Matching ignores case: "GUIDS" or "names" are recognized; any other
                            // text leaves visibility null.
                            if (string.Equals(result, "Guids", StringComparison.OrdinalIgnoreCase))
                            {
                                secureCustomerVisibility = "Guids";
                            }
                            else if (string.Equals(result, "Names", StringComparison.OrdinalIgnoreCase))
                            {
                                secureCustomerVisibility = "Names";
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore exceptions like invalid table name indicating that this is running on earlier version of DB
                    }

                    if (secureCustomerVisibility != "None")
                    {
                        var customers = new List<CustomerObject>();

                        string sql = "SELECT [UID], [Name] " +
                                                "From [app].[Customers] " +
                                                "WHERE (IsActive IS NULL OR IsActive <> 0)";

                        // Rows whose IsDeleted is NULL are dropped too, because comparing NULL
                        // with 1 is not true in SQL.
                        if (!showDeleted)
                        {
                            sql += " AND IsDeleted <> 1";
                        }

                        sql += " ORDER BY [Name]";

                        using (SqlCommand sqlCommand2 = new SqlCommand(sql, sqlConnection))
                        {
                            var reader = sqlCommand2.ExecuteReader();

                            if (reader != null)
                            {
                                while (reader.Read())
                                {
                                    var id = reader.GetGuid(0);

                                    var customer = new CustomerObject();

                                    // Every mode other than Names, including a missing setting,
                                    // labels a customer with its GUID text. That lets a UID
                                    // reloaded from settings match a label directly.
                                    if (secureCustomerVisibility != "Names")
                                    {
                                        customer.CustomerGuid = id;
                                        customer.CustomerLabel = id.ToString();
                                    }
                                    else if (secureCustomerVisibility == "Names")
                                    {
                                        customer.CustomerGuid = id;
                                        // Labels are the name followed immediately by the
                                        // hyphenated GUID in parentheses, with no space between
                                        // them.
                                        customer.CustomerLabel = reader.GetString(1) + "(" + id.ToString("D") + ")";
                                    }

                                    customers.Add(customer);
                                }
                            }
                        }

                        sqlConnection.Close();
                        return customers;
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing, this is expected with incomplete connection strings
            }

            // We need to check that we are not working against the settings-Db. If we are, or the check fails, an empty list is returned
            try
            {
                // At this point connectionString has usually had its provider stripped already, so
                // it is the stripped text that is compared.
                if (connectionString == settingsProvider.GetConnectionString(false))
                {
                    return new List<CustomerObject>();
                }
            }
            catch (Exception) { return new List<CustomerObject>(); }

            // Null tells the caller there is no list to apply, and DoWork then leaves Result
            // unset.
            return null;
        }

        /// <summary>
        /// Swaps in the new customer list and keeps the selection consistent with it. A failure
        /// while applying the result is swallowed, so the busy flag is always cleared.
        /// </summary>
        private void UpdateCustomersOnServerBackgroundWorker_RunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled == false && _updateCustomersOnServerBackgroundWorker.CancellationPending == false)
                { // The Operation was not Cancelled
                    if (e.Result is IEnumerable<CustomerObject>)
                    {
                        CustomersOnServer.Clear();
                        CustomersOnServer.AddRange(e.Result as IEnumerable<CustomerObject>);

                        // A single customer is selected automatically. Because this is not a
                        // reload, the setter also stores its UID and starts a version refresh.
                        if (CustomersOnServer.Count == 1)
                        {
                            Customer = CustomersOnServer[0].CustomerLabel;
                        }
                        else if (!CustomersOnServer.Any(i => i.CustomerLabel == Customer))
                        {
                            Customer = null;
                        }
                    }
                    else if (e.Result is Exception)
                    {
                        Exception exception = (Exception)e.Result;
                        ModernConfirmationDialog.Show("Unable to retrieve the list of customers: " + Environment.NewLine + exception.Message, "Unable to list customers", ConfirmationDialogType.Ok);
                    }
                }
            }
            catch (Exception) { }

            IsUpdatingCustomersOnServer = false;
        }

        public ICommand CancelUpdatingCustomersOnServer { get; private set; }

        private void OnCancelUpdatingCustomersOnServer()
        {
            if (_updateCustomersOnServerBackgroundWorker != null)
            {
                _updateCustomersOnServerBackgroundWorker.CancelAsync();
                IsUpdatingCustomersOnServer = false;
            }
        }

        public ICommand CreateNewCustomer { get; private set; }

        /// <summary>
        /// Opens a modal dialog that shares the settings provider. The customer list is not
        /// refreshed here when the dialog closes.
        /// </summary>
        public void OnCreateNewCustomer()
        {
            var dialog = new CreateCustomerDialog();
            var viewmodel = new CreateCustomerDialogViewModel(_settingsProvider);
            dialog.DataContext = viewmodel;
            dialog.ShowDialog();
        }

        public ObservableCollection<string> VersionsOnServer { get; private set; }

        private bool _isUpdatingVersionsOnServer;
        /// <summary>
        /// Same lifecycle as the other two workers.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _updateVersionsOnServerBackgroundWorker;

        public bool IsUpdatingVersionsOnServer
        {
            get { return _isUpdatingVersionsOnServer; }
            set
            {
                if (_isUpdatingVersionsOnServer != value)
                {
                    _isUpdatingVersionsOnServer = value;
                    OnPropertyChanged("IsUpdatingVersionsOnServer");
                }
            }
        }

        public ICommand UpdateVersionsOnServer { get; private set; }

        private void OnUpdateVersionsOnServer()
        {
            // Set before the blank-customer check so the early return can clear it again on the
            // same path.
            IsUpdatingVersionsOnServer = true;

            if (String.IsNullOrWhiteSpace(Customer))
            {
                Version = null;
                IsUpdatingVersionsOnServer = false;
                return;
            }

            _updateVersionsOnServerBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            _updateVersionsOnServerBackgroundWorker.WorkerSupportsCancellation = true;
            _updateVersionsOnServerBackgroundWorker.DoWork += UpdateVersionsOnServerBackgroundWorker_DoWork;
            _updateVersionsOnServerBackgroundWorker.RunWorkerCompleted += UpdateVersionsOnServerBackgroundWorker_RunCompleted;
            _updateVersionsOnServerBackgroundWorker.RunWorkerAsync(_settingsProvider.GetConnectionString(false));
        }

        private void UpdateVersionsOnServerBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Versions are looked up by the CustomerUid stored in the provider at run time,
                // not by the Customer label.
                e.Result = GetVersionList(e.Argument as string, _settingsProvider.Get("CustomerUid") as String, ShowDeleted);
            }
            catch (Exception exception)
            {
                e.Result = exception;
            }
        }

        /// <summary>
        /// Returns the current version names for one customer, ordered by name. It returns null
        /// when customerUid is empty, but only after the connection has opened, and also when
        /// opening or querying fails. The UID is sent as a command parameter rather than joined
        /// into the SQL text.
        /// </summary>
        public static IEnumerable<string> GetVersionList(string connectionString, string customerUid, bool showDeleted)
        {
            try
            {
                connectionString = DatabaseHelpers.StripProvider(connectionString);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();

                    try
                    {
                        var versions = new List<string>();

                        if (String.IsNullOrEmpty(customerUid))
                        {
                            return null;
                        }

                        string sql = "SELECT [Name] " +
                                                "From [app].[versions] " +
                                                "WHERE (IsCurrent <> 0) AND CustomerUID = @CustomerUid";

                        if (!showDeleted)
                        {
                            sql += " AND IsDeleted <> 1";
                        }

                        sql += " ORDER BY [Name]";

                        using (SqlCommand sqlCommand2 = new SqlCommand(sql, sqlConnection))
                        {
                            sqlCommand2.Parameters.AddWithValue("@CustomerUid", customerUid);
                            var reader = sqlCommand2.ExecuteReader();

                            if (reader != null)
                            {
                                while (reader.Read())
                                {
                                    versions.Add(reader.GetString(0));
                                }
                            }
                        }

                        return versions;
                    }
                    catch (Exception)
                    {
                        // Ignore exceptions like invalid table name indicating that this is running on earlier version of DB
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Replaces the version list and reconciles Version the same way customers are reconciled.
        /// A single version is chosen automatically, and a selection absent from the new list
        /// becomes null.
        /// </summary>
        private void UpdateVersionsOnServerBackgroundWorker_RunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled == false && _updateVersionsOnServerBackgroundWorker.CancellationPending == false)
                { // The Operation was not Cancelled
                    if (e.Result is IEnumerable<string>)
                    {
                        VersionsOnServer.Clear();
                        VersionsOnServer.AddRange(e.Result as IEnumerable<string>);

                        if (VersionsOnServer.Count == 1)
                        {
                            Version = VersionsOnServer[0];
                        }
                        else if (!VersionsOnServer.Contains(Version))
                        {
                            Version = null;
                        }
                    }
                    else if (e.Result is Exception)
                    {
                        Exception exception = (Exception)e.Result;
                        ModernConfirmationDialog.Show("Unable to retrieve the list of versions: " + Environment.NewLine + exception.Message, "Unable to list versions", ConfirmationDialogType.Ok);
                    }
                }
            }
            catch (Exception) { }

            IsUpdatingVersionsOnServer = false;
        }

        public ICommand CancelUpdatingVersionsOnServer { get; private set; }

        private void OnCancelUpdatingVersionsOnServer()
        {
            if (_updateVersionsOnServerBackgroundWorker != null)
            {
                _updateVersionsOnServerBackgroundWorker.CancelAsync();
                IsUpdatingVersionsOnServer = false;
            }
        }

        public ICommand UpdateBundlePath { get; private set; }

        /// <summary>
        /// Replaces the bundle applied last with the current path in the bundle manager. It then
        /// records the current path as applied, so later reads of HasBundlePathChanged compare
        /// against it until BundlePath is edited again.
        /// </summary>
        public void OnUpdateBundlePath()
        {
            if (_bundleManager != null)
            {
                _bundleManager.RemoveBundle(_originalBundlePath);
                _bundleManager.AddBundle(BundlePath);
                OnPropertyChanged("HasBundlePathChanged");
            }
            // Updated even without a bundle manager, so the change tracking still resets.
            _originalBundlePath = BundlePath;
        }

        /// <summary>
        /// Fills the fields from a connection string by trying each key list in order.
        /// RememberPassword is forced off. Every setter writes through to the provider.
        /// </summary>
        public void LoadValuesFromConnectionString(string connectionString, string databaseName)
        {
            var connectionBuilder = new DbConnectionStringBuilder();
            connectionBuilder.ConnectionString = connectionString;
            Server = connectionBuilder.GetConnectionStringValueText(ServerKeys);
            UserName = connectionBuilder.GetConnectionStringValueText(UserNameKeys);
            Password = connectionBuilder.GetConnectionStringValueText(PasswordKeys);
            RememberPassword = false;
            var sqlAuthType = connectionBuilder.GetConnectionStringValueText(AuthenticationKeys);
            Authentication = GetSqlAuthTypeFromConnectionStringPropertyValue(sqlAuthType);
            // Database is assigned last, so the customer refresh its setter starts runs after
            // server, credentials and authentication have been stored.
            Database = databaseName;
        }

        /// <summary>
        /// Parses a connection string value and returns the equivelent SqlServerAuthenticationType.
        /// Defaults to SqlServerAuthenticationType.SqlServerAuthentication.
        /// </summary>
        /// <param name="authValue">Value from the connection string</param>
        /// <returns>equivelent SqlServerAuthenticationType enum</returns>
        public SqlServerAuthenticationType GetSqlAuthTypeFromConnectionStringPropertyValue(string authValue)
        {
            // Comparisons ignore case. "True", "yes" and "SSPI" all mean Windows sign-in, while
            // null, "false" or any unrecognized text falls through to SQL Server authentication.
            if (string.Equals(authValue, "SSPI",
                       StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(authValue, "yes",
                       StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(authValue, "true",
                       StringComparison.OrdinalIgnoreCase))
            {
                return SqlServerAuthenticationType.WindowsAuthentication;
            }
            else if (string.Equals(authValue, "Active Directory Interactive",
                       StringComparison.OrdinalIgnoreCase))
            {
                return SqlServerAuthenticationType.AadMultiFactorAuthentication;
            }
            else if (string.Equals(authValue, "Active Directory Password",
                       StringComparison.OrdinalIgnoreCase))
            {
                return SqlServerAuthenticationType.AadPasswordAuthentication;
            }
            else if (string.Equals(authValue, "Active Directory Integrated",
                       StringComparison.OrdinalIgnoreCase))
            {
                return SqlServerAuthenticationType.AadIntegratedAuthentication;
            }
            else
            {
                return SqlServerAuthenticationType.SqlServerAuthentication;
            }
        }

        /// <summary>
        /// Builds a connection string from the current fields. The key lists are reset first, so
        /// values assigned through the protected setters never change the key names written. Only
        /// the keys that fit the chosen authentication are emitted.
        /// </summary>
        public string GetConnectionString()
        {
            var connectionBuilder = new DbConnectionStringBuilder();
            ServerKeys = new[] { "Data Source", "Server" };
            UserNameKeys = new[] { "User ID", "Uid" };
            PasswordKeys = new[] { "Password", "Pwd" };
            DatabaseKeys = new[] { "Initial Catalog", "Database" };
            AuthenticationKeys = new[] { "Integrated Security", "Trusted_Connection", "Authentication" };


            connectionBuilder[ServerKeys[0]] = Server;
            connectionBuilder[DatabaseKeys[0]] = Database;

            switch (Authentication)
            {
                case SqlServerAuthenticationType.WindowsAuthentication:
                    // Windows sign-in writes Integrated Security=SSPI and no user name or
                    // password.
                    connectionBuilder[AuthenticationKeys[0]] = "SSPI";
                    break;

                case SqlServerAuthenticationType.AadPasswordAuthentication:
                    // Index 2 is the Authentication key, which carries the Azure AD mode text that
                    // GetSqlAuthTypeFromConnectionStringPropertyValue maps back.
                    connectionBuilder[AuthenticationKeys[2]] = "Active Directory Password";
                    connectionBuilder[UserNameKeys[0]] = UserName;
                    // A password is included only when RememberPassword is set. Example: SQL
                    // Server authentication with server srv, database db, user u and
                    // RememberPassword off yields Data Source, Initial Catalog and User ID entries
                    // and no Password.
                    if (RememberPassword)
                    {
                        connectionBuilder[PasswordKeys[0]] = Password;
                    }
                    break;

                case SqlServerAuthenticationType.AadIntegratedAuthentication:
                    connectionBuilder[AuthenticationKeys[2]] = "Active Directory Integrated";
                    break;

                case SqlServerAuthenticationType.AadMultiFactorAuthentication:
                    // Interactive sign-in carries the user name but never a password.
                    connectionBuilder[AuthenticationKeys[2]] = "Active Directory Interactive";
                    connectionBuilder[UserNameKeys[0]] = UserName;
                    break;

                case SqlServerAuthenticationType.SqlServerAuthentication:
                    connectionBuilder[UserNameKeys[0]] = UserName;
                    if (RememberPassword)
                    {
                        connectionBuilder[PasswordKeys[0]] = Password;
                    }
                    break;
            }

            return connectionBuilder.ConnectionString;
        }

        private static string GetBinarySourceLocation()
        {
            // Converts the executing assembly's CodeBase URI to a local file path and returns its
            // directory.
            Uri codebase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(codebase.LocalPath);
        }

        /// <summary>
        /// The label is what the pane shows and what the Customer setter matches against; the GUID
        /// is what gets stored as CustomerUid.
        /// </summary>
        public class CustomerObject : INotifyPropertyChanged
        {
            private string _customerLabel;
            public string CustomerLabel
            {
                get
                {
                    return _customerLabel;
                }
                set
                {
                    if (_customerLabel != value)
                    {
                        _customerLabel = value;
                        OnPropertyChanged("CustomerLabel");
                    }
                }
            }

            private Guid _customerGuid;
            public Guid CustomerGuid
            {
                get
                {
                    return _customerGuid;
                }
                set
                {
                    if (_customerGuid != value)
                    {
                        _customerGuid = value;
                        OnPropertyChanged("CustomerGuid");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(string propertyName)
            {
                // Raises only when a handler is attached; each setter calls this only when the
                // value really changed.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
