namespace Ixvatro.Windows.Controls.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using global::Ixvatro.Utility.LicenseKeys;
    using global::Ixvatro.Utility.Options;
    using global::Ixvatro.Windows.Controls.App;
    using global::Ixvatro.Windows.Controls.Dialogs;
    using global::Ixvatro.Windows.Controls.Dialogs.Account;
    using global::Ixvatro.Windows.Controls.Dialogs.LicenseActivation;
    using global::Ixvatro.Windows.Controls.Dialogs.TrialActivation;
    using global::Ixvatro.Windows.Controls.Properties;
    using global::Ixvatro.Windows.Controls.ViewModel;

    /// <summary>
    /// This class handles licensing for the Installation process.
    /// </summary>
    /// <remarks>
    /// -------------------------------------
    /// IMPORTANT
    /// -----------
    /// YOU MUST SET PROPERTIES ON THIS CLASS BEFORE CALLING CheckLicense() OR
    /// Instance() ON THIS CLASS.
    /// 
    /// Failure to do so will result in a
    ///   Ixvatro.Utility.LicenseKeys.LicenseNotEnteredException
    /// or
    ///   System.Exception
    /// -------------------------------------
    /// </remarks>
    public class InstallationManager 
    {
        #region Singleton Pattern

        #region Properties

        /// <summary>
        /// These static settings are read only when GetInstance builds the instance. Changing them
        /// later has no effect until ClearInstance is called and GetInstance runs again.
        /// </summary>
        public static string CryptoProjectKeyResourceName { get; set; }

        public static string EulaResourceName { get; set; }

        public static string ActivationDialogTitle { get; set; }

        /// <summary>
        /// The friendly name of the product; usually a short modification of the resource assembly's file name.
        /// </summary>
        public static string ProductFriendlyName { get; set; }

        /// <summary>
        /// Registry key prefix for license data.
        /// </summary>
        public static string LicenseRegistryKey { get; set; }

        /// <summary>
        /// Copied onto the LicenseKey when the instance is built.
        /// </summary>
        public static string SecondaryLicenseRegistryKey { get; set; }

        /// <summary>
        /// The product assembly, e.g. BIDS Helper, BIST, Ixvatro Core.
        /// </summary>
        public static Assembly ProductAssembly { get; set; }

        /// <summary>
        /// The resource assembly, e.g. Ixvatro.Ixvatro.Biml.BidsHelper.Install.
        /// </summary>
        public static Assembly ResourceAssembly { get; set; }

        public static string OverrideProduct { get; set; }

        #endregion

        #region Constructors

        private InstallationManager(Assembly resourceAssembly, string cryptoProjectKeyResourceName, string eulaResourceName, string licenseRegistryKey)
            : this(resourceAssembly, cryptoProjectKeyResourceName, eulaResourceName, licenseRegistryKey, null)
        {
        }

        private InstallationManager(Assembly resourceAssembly, string cryptoProjectKeyResourceName, string eulaResourceName, string licenseRegistryKey, string overrideProduct)
        {
            // GetManifestResourceStream returns null when the named resource is absent. The
            // streams are passed to LicenseKey and are not disposed here. A null ResourceAssembly
            // throws.
            Stream privateKeyStream = resourceAssembly.GetManifestResourceStream(cryptoProjectKeyResourceName);
            Stream eulaStream = resourceAssembly.GetManifestResourceStream(eulaResourceName);
            // Assigning through the property setter also hands the key to LicensedFeatureManager.
            this.LicenseKey = new LicenseKey(privateKeyStream, licenseRegistryKey, resourceAssembly.GetName(), eulaStream, EncryptedUserSettingsManager.GetInstance(null), overrideProduct) { SecondaryLicenseRegistryKey = SecondaryLicenseRegistryKey };
        }

        #endregion

        /// <summary>
        /// Returns the static instance of the InstallationManager.
        /// </summary>
        public static InstallationManager GetInstance()
        {
            // 
            // Double-Checked Locking Singleton
            //    
            //    From the CLR, the first singleton pattern is sufficient for guaranteeing a 
            // single instance, but we used the "Double-Checked Locking Singleton" for cases
            // when we may use this multi-threaded.
            // 
            // Source: http://msdn.microsoft.com/en-us/library/ff650316.aspx
            if (_installationManager == null)
            {
                // The field is volatile and the null check is repeated under the lock, so threads
                // that call at the same first moment still build only one instance.
                lock (_syncRoot)
                {
                    if (_installationManager == null)
                    {
                        _installationManager = new InstallationManager(ResourceAssembly, CryptoProjectKeyResourceName, EulaResourceName, LicenseRegistryKey, OverrideProduct);
                    }
                }
            }

            return _installationManager;
        }

        public static void ClearInstance()
        {
            // This is not locked. The next GetInstance builds a fresh instance from the static
            // settings as they are then, and that replaces the key held by LicensedFeatureManager.
            _installationManager = null;
        }

        // Volatile prevents multiple threads from having a stale copy in their registers.
        // Source: http://msdn.microsoft.com/en-us/library/ff650316.aspx
        private static volatile InstallationManager _installationManager;
        private static object _syncRoot = new object();

        #endregion

        #region Properties

        public LicenseKey LicenseKey
        {
            get
            {
                return _licenseKey;
            }

            private set
            {
                // Assigning the same key again does not notify LicensedFeatureManager.
                if (_licenseKey != value)
                {
                    _licenseKey = value;

                    // NB: This has major implications on the behavior of the entire product. If we haven't had
                    //     this call here and instead let LicensedFeatureManager automatically create its own
                    //     license key for us, then the dialog boxes with Buy Now and Activate License buttons
                    //     would link to the wrong license key, an obvious problem.
                    LicensedFeatureManager.GetInstance().SetCustomLicenseKey(_licenseKey);
                }
            }
        }

        private LicenseKey _licenseKey;

        public static AssemblyName AssemblyName
        {
            get
            {
                // Throws NullReferenceException while ResourceAssembly is unset.
                return ResourceAssembly.GetName();
            }
        }

        public AccountViewModel AccountViewModel
        {
            get
            {
                // Built once, with the key that is current at first access; a later
                // SetCustomLicenseKey does not reach it. The plugin list is a snapshot, and it is
                // empty when the application isn't an ApplicationBase.
                if (_accountViewModel == null)
                {
                    _accountViewModel = new AccountViewModel
                    {
                        LicenseKey = LicenseKey,
                        ProductAssembly = ProductAssembly,
                        TipsUrl = "http://www.vendor.example/BimlStudio/tips",
                        UpdatesUrl = "http://www.vendor.example/BimlStudio/updates",
                        PluginAssemblies = Application.Current is ApplicationBase ? ((ApplicationBase)Application.Current).PluginAssemblies.ToList() : new List<string>()
                    };
                }

                return _accountViewModel;
            }
        }

        private AccountViewModel _accountViewModel;

        #endregion

        #region Member Methods

        /// <summary>
        /// Asynchronously approve and activate the license.
        /// </summary>
        /// <param name="sendUsageReport"></param>
        /// <param name="usageReportType">The current user interaction that sent this report, if applicable. This may include "Install" or "Open Designer" from BIDS Helper, for example.</param>
        public void CheckLicenseAsync(bool sendUsageReport, string usageReportType)
        {
            // The usage report is sent right away, without waiting for the update. The update's
            // result is handled in OnUpdateLicenseAsyncCompleted.
            this.LicenseKey.UpdateLicenseAsync(this.OnUpdateLicenseAsyncCompleted);
            this.LicenseKey.SendUsageReport(usageReportType, null);
        }

        /// <summary>
        /// Approve and activate the license.
        /// </summary>
        /// <param name="sendUsageReport"></param>
        /// <returns>True if there was a blocking licensing issue. False if the application may continue running.</returns>
        /// <remarks>
        /// This is an internal synchronous method. External classes should call CheckLicenseAsync() instead.
        /// 
        /// -------------------------------------
        /// IMPORTANT
        /// -----------
        /// YOU MUST SET PROPERTIES ON THIS CLASS BEFORE CALLING CheckLicense()
        /// 
        /// Failure to do so will result in a
        ///   Ixvatro.Utility.LicenseKeys.LicenseNotEnteredException
        /// or
        ///   System.Exception
        /// -------------------------------------
        /// </remarks>
        public bool CheckLicense(bool sendUsageReport)
        {
            // Only one outcome is acted on: no key offers a trial, an error opens the key dialog,
            // and a warning posts a notification. HasError is read again afterwards, so a dialog
            // that fixes the key lets the session start and makes the method return false.
            this.LicenseKey.UpdateLicense();

            if (this.LicenseKey.IsLicenseNotEntered)
            {
                this.PromptUserToStartTrial();
            }
            else if (this.LicenseKey.HasError)
            {
                this.PromptUserToEnterLicense(this.LicenseKey.Message);
            }
            else if (this.LicenseKey.HasWarning)
            {
                // The asynchronous path raises the same warning.
                NotificationManager.GetInstance().Notify("ProductKeyWarning", NotificationImportance.Critical, "Product Key Warning!", LicenseKey.Message, true, null, ResourceAssembly, "Ixvatro.BimlStudio.Commands.GenericCommands", "OpenAccount", null);
            }

            if (!this.LicenseKey.HasError)
            {
                this.LicenseKey.StartSession();
            }
            
            return this.LicenseKey.HasError;
        }

        private void OnUpdateLicenseAsyncCompleted(IAsyncResult ar)
        {
            // Without a running WPF application there is no dispatcher or window, so the result is
            // ignored.
            if (ar != null && Application.Current != null)
            {
                if (LicenseKey.HasError)
                {
                    // Dispatcher.Invoke blocks until the dialog closes, so the exit check below
                    // sees any key entered in it.
                    Application.Current.Dispatcher.Invoke(new Action(
                        () =>
                            {
                                this.PromptUserToEnterLicense(LicenseKey.Message);
                            }));
                }
                else if (LicenseKey.HasWarning)
                {
                    Application.Current.Dispatcher.Invoke(new Action(
                        () =>
                            {
                                NotificationManager.GetInstance().Notify("ProductKeyWarning", NotificationImportance.Critical, "Product Key Warning!", LicenseKey.Message, true, null, ResourceAssembly, "Ixvatro.BimlStudio.Commands.GenericCommands", "OpenAccount", null);
                            }));
                }

                // HasError is read after the dialog, so the application is forced to exit only if
                // the key is still in error.
                if (this.LicenseKey.HasError && Application.Current is ApplicationBase)
                {                    
                    Application.Current.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            ((ApplicationBase)Application.Current).ForceExit.Execute(null);
                        }));                    
                }
            }
        }

        private void PromptUserToStartTrial()
        {
            Window ownerWindow = this.GetOwnerWindow();

            TrialActivationDialog trialActivationDialog = new TrialActivationDialog(string.IsNullOrEmpty(ActivationDialogTitle) ? Resources.TrialActivationDialogTitle : ActivationDialogTitle, this.LicenseKey, ownerWindow);
            // Cancelling the dialog reports nothing. A failure is reported only when the dialog
            // was confirmed but left the key invalid.
            if (trialActivationDialog.ShowDialog() == true && !this.LicenseKey.IsValid)
            {
                this.InformUserOfTrialActivationFailure();
            }
        }

        /// <summary>
        /// This method should only be called when the user interface is known to be running because it informs the user via a Window.
        /// </summary>
        public void InformUserOfTrialActivationFailure()
        {
            // A code without a valid licence points to the activation server. No code at all means
            // the trial was never granted.
            if (!string.IsNullOrWhiteSpace(this.LicenseKey.LicenseCode))
            {
                if (!this.LicenseKey.IsValid)
                {
                    ModernConfirmationDialog.Show(string.Format(CultureInfo.CurrentCulture, Resources.TrialActivationServerUnavailableDialogText), string.Format(CultureInfo.CurrentCulture, Resources.TrialActivationServerUnavailableDialogTitle), ConfirmationDialogType.Ok);
                }
            }
            else
            {
                ModernConfirmationDialog.Show(string.Format(CultureInfo.CurrentCulture, Resources.TrialUnexpectedlyNotActivatedText), string.Format(CultureInfo.CurrentCulture, Resources.TrialUnexpectedlyNotActivatedTitle), ConfirmationDialogType.Ok);
            }
        }

        private void PromptUserToEnterLicense(string message)
        {
            this.PromptUserToEnterLicense(message, false);
        }

        private void PromptUserToEnterLicense(string message, bool trialExpired)
        {
           //Application.Current will be null if calling CheckLicense from BIST Installer, for example
           if (Application.Current != null) 
           {
               Window ownerWindow = this.GetOwnerWindow();

               LicenseActivationDialog activationDialog = new LicenseActivationDialog(Resources.LicenseActivationDialogTitle, this.LicenseKey, trialExpired, ownerWindow, message);
               activationDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Find the appropriate window to display modally above. Also used for DPI scaling.
        /// </summary>
        /// <returns></returns>
        private Window GetOwnerWindow()
        {
            // The splash screen is preferred while it is loaded, then the main window. The cast
            // throws when the application isn't an ApplicationBase; the code then falls back to
            // the window holding the thread's active handle, and finally to MainWindow.
            Window ownerWindow;
            try
            {
                global::Ixvatro.Windows.Controls.App.SplashScreen splashScreen = ((ApplicationBase)Application.Current).SplashScreen;
                ownerWindow = splashScreen != null && splashScreen.IsLoaded ? splashScreen : Application.Current.MainWindow;
            }
            catch(Exception)
            {
                try
                {
                    IntPtr active = GetActiveWindow();
                    // SingleOrDefault gives null when no window has that handle.
                    ownerWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(window => new WindowInteropHelper(window).Handle == active);
                }
                catch(Exception)
                {
                    ownerWindow = Application.Current.MainWindow;
                }
            }

            return ownerWindow;
        }

        /// <summary>
        /// GetActiveWindow reports only a window of the calling thread, so this fallback finds a
        /// match only when called on the UI thread.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        private static extern IntPtr GetActiveWindow();

        public void SetCustomLicenseKey(LicenseKey licenseKey)
        {
            // Goes through the setter, so LicensedFeatureManager receives the same key.
            this.LicenseKey = licenseKey;
        }
        #endregion
    }
}
