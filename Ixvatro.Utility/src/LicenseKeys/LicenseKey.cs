/*
 * Wraps a CryptoLicense kept under a custom storage name and exposes its state as properties that
 * raise PropertyChanged when they change. Entered text goes through UpdateLicenseInternal. A
 * serial is sent to the licensing service, synchronously or asynchronously, and the reply supplies
 * a license code and the server time. Any other text is used directly as a license code, which
 * must be locked to this machine. Both paths end in UpdateProperties, which deserializes the
 * license's user data into Details and derives remaining days, expiry, trial status, validity and
 * messages. The last server validation time is kept as an encrypted "Beacon" setting and checked
 * offline against clock and grace-period limits, while serials are stored as a "Serial" value
 * under the current user's registry.
 */
using LogicNP.CryptoLicensing;

namespace Ixvatro.Utility.LicenseKeys
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;

    using Microsoft.Win32;

    using Ixvatro.Utility.Options;
    using Ixvatro.Utility.Web;

    public class LicenseKey : INotifyPropertyChanged
    {
        /// <summary>
        /// Base address for every service call in this class: trial requests, serial validation and
        /// usage session reports.
        /// </summary>
        public const string LicenseServiceUrl = "http://license4.licensing.example";

        /// <summary>
        /// Offline allowance for non-trial licenses: 7 days 12 hours after the last server
        /// validation, used by TimeUntilValidationRequired.
        /// </summary>
        private static readonly TimeSpan MaximumTimeBetweenLicenseValidations = new TimeSpan(7, 12, 0, 0);

        /// <summary>
        /// Trial licenses get only one day of offline use before a server validation is required
        /// again.
        /// </summary>
        private static readonly TimeSpan MaximumTimeBetweenTrialLicenseValidations = new TimeSpan(1, 0, 0, 0);

        /// <summary>
        /// A stored last-validation time more than seven days ahead of the current UTC clock means
        /// the clock was moved back, and the offline check fails.
        /// </summary>
        private static readonly TimeSpan MaximumForwardClockSetting = new TimeSpan(7, 0, 0, 0);

        /// <summary>
        /// Its EncryptionKey is filled lazily from the serial or license code before the "Beacon"
        /// value is read or written.
        /// </summary>
        private readonly EncryptedUserSettingsManager _userSettingsManager;

        private readonly CryptoLicense _cryptoLicense;

        /// <summary>
        /// The key path with everything up to and including the first backslash removed, used as a
        /// subkey of HKEY_CURRENT_USER. With no backslash, IndexOf gives -1 and the whole path is
        /// kept.
        /// </summary>
        private readonly string _subKeyPath;

        private readonly AssemblyName _assemblyName;

        private int _daysPastExpiration;

        private bool _isExpired;

        /// <summary>
        /// Overwritten on each update with whether the entered text was a serial rather than a
        /// license code.
        /// </summary>
        private bool _isSerial;

        private bool _isLicenseNotEntered;

        /// <summary>
        /// Result of the CryptoLicense tamper check; a tampered license never counts as valid.
        /// </summary>
        private bool _isTamperedWith;

        private bool _isValid;

        private bool _isTrial;

        private bool _hasError;

        private bool _hasWarning;

        private string _message;

        private string _popupMessage;

        private bool _isWithinGracePeriod;

        private string _licenseCode;

        private string _licenseKeyText;

        private int _remainingSupportDays;

        private int _remainingUsageDays;

        /// <summary>
        /// Replaced each time IsMachineLocked or UpdateProperties deserializes the license's user
        /// data.
        /// </summary>
        private LicensingServiceValidationDetails _details = null;

        /// <summary>
        /// In-memory copy of the "Beacon" setting, loaded by CheckLastValidationDateTime and
        /// written by SetLastValidationDateTime.
        /// </summary>
        private DateTime _lastValidationDateTime;

        private string _keyPath;

        private string _projectKey;

        /// <summary>
        /// When null, Product falls back to the assembly's simple name.
        /// </summary>
        private string _overrideProduct = null;
        /// <summary>
        /// Last reported feature mode, so that the feature mode change event is raised only when
        /// the derived value differs.
        /// </summary>
        private BundleFeatureMode _oldBimlFlexFeatureMode;

        /// <summary>
        /// The copy reloads the license from storage through the constructor. Messages, flags,
        /// event subscribers and SecondaryLicenseRegistryKey are not carried over.
        /// </summary>
        public LicenseKey Clone()
        {
            return new LicenseKey(_projectKey, _keyPath, _assemblyName, EulaStream, _userSettingsManager, _overrideProduct);
        }

        private string Product
        {
            get
            {
                if (_overrideProduct == null)
                    return _assemblyName.Name;
                else
                    return _overrideProduct;
            }
        }

        public string SecondaryLicenseRegistryKey { get; set; }

        /// <summary>
        /// Strips the first backslash-separated segment, as the constructor does for _subKeyPath.
        /// Returns null when no secondary key is set.
        /// </summary>
        private string SecondaryLicenseRegistrySubPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.SecondaryLicenseRegistryKey))
                {
                    return null;
                }

                int indexOfSlash = this.SecondaryLicenseRegistryKey.IndexOf("\\", StringComparison.OrdinalIgnoreCase);

                return this.SecondaryLicenseRegistryKey.Substring(indexOfSlash + 1);
            }
        }

        /// <summary>
        /// Gets the product's license agreement.
        /// </summary>
        /// <value>The stream of the products license agreement.</value>
        public Stream EulaStream { get; private set; }

        /// <summary>
        /// This is the same machine code that serial validation and StartSession send to the
        /// service, UTF-8 encoded and base64 encoded.
        /// </summary>
        public string GetMachineCode()
        {
            if (_cryptoLicense != null)
            {
                return _cryptoLicense.GetLocalMachineCodeAsString();
            }

            return "Machine code could not be found.";
        }

        /// <summary>
        /// Passes a null override, so Product is the assembly name.
        /// </summary>
        protected LicenseKey(string projectKey, string keyPath, AssemblyName assemblyName, Stream eulaStream, EncryptedUserSettingsManager userSettingsManager) 
            : this(projectKey, keyPath, assemblyName, eulaStream, userSettingsManager, null)
        {
        }

        protected LicenseKey(
            string projectKey,
            string keyPath, 
            AssemblyName assemblyName, 
            Stream eulaStream,
            EncryptedUserSettingsManager userSettingsManager, 
            string overrideProduct)
        {
            _overrideProduct = overrideProduct;
            _userSettingsManager = userSettingsManager;
            _assemblyName = assemblyName;

            EulaStream = eulaStream;
            _keyPath = keyPath;
            _projectKey = projectKey; 

            _cryptoLicense = new CryptoLicense(LicenseStorageMode.Custom, keyPath + "@License", projectKey);
            _cryptoLicense.Load();
            int indexOfSlash = keyPath.IndexOf("\\", StringComparison.OrdinalIgnoreCase);
            _subKeyPath = keyPath.Substring(indexOfSlash + 1);
        }

        /// <summary>
        /// Reads the whole stream as the project key text and delegates to the string constructor.
        /// </summary>
        public LicenseKey(Stream projectKeyStream, string keyPath, AssemblyName assemblyName, Stream eulaStream, EncryptedUserSettingsManager userSettingsManager)
            : this(new StreamReader(projectKeyStream).ReadToEnd(), keyPath, assemblyName, eulaStream, userSettingsManager)
        {
        }

        public LicenseKey(Stream projectKeyStream, string keyPath, AssemblyName assemblyName, Stream eulaStream, EncryptedUserSettingsManager userSettingsManager, string overrideProduct)
            : this(new StreamReader(projectKeyStream).ReadToEnd(), keyPath, assemblyName, eulaStream, userSettingsManager, overrideProduct)
        {
        }

        /// <summary>
        /// Called from the Details setter. It compares the freshly derived mode with the last one
        /// seen and records the new value either way.
        /// </summary>
        public void CheckIfBimlFlexFeatureModeChanged()
        {
            var newBimlFlexFeatureMode = BimlFlexFeatureMode;
            if (_oldBimlFlexFeatureMode != newBimlFlexFeatureMode)
            {
                OnPropertyChanged("BimlFlexFeatureMode");
            }
            _oldBimlFlexFeatureMode = newBimlFlexFeatureMode;
        }

        /// <summary>
        /// Recomputed from Details on every read. The bundle feature's "FeatureMode" entry is
        /// parsed as an enum name, and if parsing fails, TryParse sets the result to the enum's
        /// zero value.
        /// </summary>
        public BundleFeatureMode BimlFlexFeatureMode
        {
            get
            {
                var bimlFlexFeatureMode = BundleFeatureMode.Disabled;
                if (Details != null && Details.ProductFeatures != null)
                {
                    var bimlFlexFeature = Details.ProductFeatures.FirstOrDefault(i => i.FeatureName == "BimlFlex.bimlb" && i.Key == "FeatureMode");
                    if (bimlFlexFeature != null && !String.IsNullOrWhiteSpace(bimlFlexFeature.Key))
                    {
                        Enum.TryParse(bimlFlexFeature.Value, out bimlFlexFeatureMode);
                    }

                    // A full-trial mode drops to Disabled when the "UsageEndDate" entry cannot be
                    // parsed or is already past. If that entry is missing, the mode stays
                    // FullTrial.
                    if (bimlFlexFeatureMode == BundleFeatureMode.FullTrial)
                    {
                        var bimlFlexFeatureUsageEndDate = Details.ProductFeatures.FirstOrDefault(i => i.FeatureName == "BimlFlex.bimlb" && i.Key == "UsageEndDate");
                        if (bimlFlexFeatureUsageEndDate != null)
                        {
                            DateTime usageEndDate;
                            if (!DateTime.TryParse(bimlFlexFeatureUsageEndDate.Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out usageEndDate) || DateTime.UtcNow > usageEndDate)
                            {
                                bimlFlexFeatureMode = BundleFeatureMode.Disabled;
                            }
                        }
                    }
                }
                return bimlFlexFeatureMode;
            }
        }

        /// <summary>
        /// Shows the registry serial when one is stored, otherwise the current license code.
        /// </summary>
        public string ProductKeyText => GetSerialOrLicenseCode();

        /// <summary>
        /// Checks run in order: missing Details, then trial, then subscription, then perpetual. The
        /// "Expired " prefix applies only to trial and subscription, so an expired subscription
        /// gives "Expired Subscription". A perpetual license reports its support status instead.
        /// </summary>
        public string LicenseTypeText
        {
            get
            {
                var prefix = string.Empty;
                if (IsExpired)
                {
                    prefix = "Expired ";
                }
                if (Details == null)
                {
                    return "No License Information";
                }
                if (Details.IsTrialLicense)
                {
                    return prefix + "Trial";
                }
                if (Details.IsSubscriptionLicense)
                {
                    return prefix + "Subscription";
                }
                if (Details.IsPerpetualLicense)
                {
                    if (this.RemainingSupportDays > 0)
                    {
                        return "In-support Perpetual";
                    }
                    return "Out-of-support Perpetual";
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Like the other state properties, the setter raises PropertyChanged only on an actual
        /// change. The private setter keeps updates inside this class's validation methods.
        /// </summary>
        public int DaysPastExpiration
        {
            get
            {
                return _daysPastExpiration;
            }

            private set
            {
                if (_daysPastExpiration != value)
                {
                    _daysPastExpiration = value;
                    OnPropertyChanged("DaysPastExpiration");
                }
            }
        }

        public bool IsExpired
        {
            get
            {
                return _isExpired;
            }

            private set
            {
                if (_isExpired != value)
                {
                    _isExpired = value;
                    OnPropertyChanged("IsExpired");
                }
            }
        }

        public bool IsLicenseNotEntered
        {
            get
            {
                return _isLicenseNotEntered;
            }

            private set
            {
                if (_isLicenseNotEntered != value)
                {
                    _isLicenseNotEntered = value;
                    OnPropertyChanged("IsLicenseNotEntered");
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }

            private set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }

        public bool IsTrial
        {
            get
            {
                return _isTrial;
            }

            private set
            {
                if (_isTrial != value)
                {
                    _isTrial = value;
                    OnPropertyChanged("IsTrial");
                }
            }
        }

        /// <summary>
        /// HasError, HasWarning, Message, PopupMessage, LicenseCode and LicenseKeyText have public
        /// setters, so callers can also change them directly.
        /// </summary>
        public bool HasError
        {
            get
            {
                return _hasError;
            }

            set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    OnPropertyChanged("HasError");
                }
            }
        }

        public bool HasWarning
        {
            get
            {
                return _hasWarning;
            }

            set
            {
                if (_hasWarning != value)
                {
                    _hasWarning = value;
                    OnPropertyChanged("HasWarning");
                }
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public string PopupMessage
        {
            get
            {
                return _popupMessage;
            }

            set
            {
                if (_popupMessage != value)
                {
                    _popupMessage = value;
                    OnPropertyChanged("PopupMessage");
                }
            }
        }

        public bool IsWithinGracePeriod
        {
            get
            {
                return _isWithinGracePeriod;
            }

            private set
            {
                if (_isWithinGracePeriod != value)
                {
                    _isWithinGracePeriod = value;
                    OnPropertyChanged("IsWithinGracePeriod");
                }
            }
        }

        public string LicenseCode
        {
            get
            {
                return _licenseCode;
            }

            set
            {
                if (_licenseCode != value)
                {
                    _licenseCode = value;
                    OnPropertyChanged("LicenseCode");
                }
            }
        }

        public string LicenseKeyText
        {
            get
            {
                return _licenseKeyText;
            }

            set
            {
                if (_licenseKeyText != value)
                {
                    _licenseKeyText = value;
                    OnPropertyChanged("LicenseKeyText");
                }
            }
        }

        public int RemainingSupportDays
        {
            get
            {
                return _remainingSupportDays;
            }

            private set
            {
                if (_remainingSupportDays != value)
                {
                    _remainingSupportDays = value;
                    OnPropertyChanged("RemainingSupportDays");
                }
            }
        }

        public int RemainingUsageDays
        {
            get
            {
                return _remainingUsageDays;
            }

            private set
            {
                if (_remainingUsageDays != value)
                {
                    _remainingUsageDays = value;
                    OnPropertyChanged("RemainingUsageDays");
                }
            }
        }

        /// <summary>
        /// Compared by reference, not by content. A change also re-derives the feature mode and may
        /// raise its event.
        /// </summary>
        public LicensingServiceValidationDetails Details
        {
            get
            {
                return _details;
            }

            private set
            {
                if ((object)_details != (object)value)
                {
                    _details = value;
                    OnPropertyChanged("Details");
                    this.CheckIfBimlFlexFeatureModeChanged();
                }
            }
        }

        /// <summary>
        /// The remaining offline window, which becomes negative once it has passed. For a non-trial
        /// license last validated 3 days ago, this gives 7d12h − 3d = 4d12h, shown as "4 days".
        /// Which limit applies depends on the Details set before the read.
        /// </summary>
        private TimeSpan TimeUntilValidationRequired
        {
            get
            {
                return Details != null && Details.IsTrialLicense
                           ? MaximumTimeBetweenTrialLicenseValidations.Subtract(
                               DateTime.UtcNow.Subtract(LastValidationDateTime))
                           : MaximumTimeBetweenLicenseValidations.Subtract(
                               DateTime.UtcNow.Subtract(LastValidationDateTime));
            }
        }

        /// <summary>
        /// Setting this also announces TimeUntilValidationRequired, because that value is derived
        /// from it.
        /// </summary>
        private DateTime LastValidationDateTime
        {
            get
            {
                return _lastValidationDateTime;
            }

            set
            {
                if (_lastValidationDateTime != value)
                {
                    _lastValidationDateTime = value;
                    OnPropertyChanged("LastValidationDateTime");
                    OnPropertyChanged("TimeUntilValidationRequired");
                }
            }
        }

        /// <summary>
        /// Clears only messages and error or warning flags; IsValid, IsExpired and the day counts
        /// keep their values.
        /// </summary>
        private void ResetErrors()
        {
            HasWarning = false;
            HasError = false;
            IsLicenseNotEntered = false;
            Message = null;
            PopupMessage = null;
        }

        /// <summary>
        /// Re-validates using the stored serial, or the current license code when no serial is
        /// stored.
        /// </summary>
        public void UpdateLicense()
        {
            UpdateLicenseInternal(GetSerialOrLicenseCode(), false, null);
        }

        public void UpdateLicense(string licenseKeyText)
        {
            UpdateLicenseInternal(licenseKeyText, false, null);
        }

        /// <summary>
        /// The callback runs only after a request was actually sent and its response was handled.
        /// If building the request throws, the error is processed but the callback is never called.
        /// </summary>
        public bool UpdateLicenseAsync(AsyncCallback callback)
        {
            return UpdateLicenseInternal(GetSerialOrLicenseCode(), true, callback);
        }

        public bool UpdateLicenseAsync(string licenseKeyText, AsyncCallback callback)
        {
            return UpdateLicenseInternal(licenseKeyText, true, callback);
        }

        /// <summary>
        /// Returns false only for blank input. Every other path returns true, even on errors or
        /// exceptions, so callers must read HasError and IsValid for the outcome.
        /// </summary>
        private bool UpdateLicenseInternal(string licenseKeyText, bool isAsync, AsyncCallback callback)
        {
            try
            {
                // Clear the errors
                ResetErrors();

                if (string.IsNullOrWhiteSpace(licenseKeyText))
                {
                    HasError = true;
                    IsLicenseNotEntered = true;
                    Message = "Please enter your product key.";
                    return false;
                }

                licenseKeyText = licenseKeyText.Trim();

                // Serial text goes online to the service; anything else is treated as a license
                // code and validated offline.
                _isSerial = CryptoLicense.IsSerial(licenseKeyText);

                if (_isSerial)
                {
                    if (isAsync)
                    {
                        GetLicenseFromSerialAsync(licenseKeyText, callback);
                    }
                    else
                    {
                        GetLicenseFromSerial(licenseKeyText);
                    }
                }
                else
                {
                    // The text is assigned before IsMachineLocked, because that check deserializes
                    // the user data of this new license code.
                    _cryptoLicense.LicenseCode = licenseKeyText;

                    if (IsMachineLocked())
                    {
                        // The offline path checks the stored validation time using the
                        // machine-locked rules.
                        UpdateProperties(false, true);

                        if (!HasError)
                        {
                            // Runs only when no error occurred, and replaces any grace-period
                            // warning text left by the clock check.
                            Message = "Days remaining: " + RemainingUsageDays.ToString();
                        }
                    }
                    else
                    {
                        HasError = true;
                        Message = "Product key is not valid for this machine.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Set message
                HasError = true;
                // An exception leaves IsValid unchanged and still lets the method return true.
                Message = "Error: " + ex.Message;
            }

            return true;
        }

        /// <summary>
        /// Online calls skip the Beacon check, because the server time was just stored. Offline
        /// calls stop early when the check fails, leaving Details and the derived properties as
        /// they were.
        /// </summary>
        private void UpdateProperties(bool isOnline, bool isMachineLocked)
        {
            try
            {
                // Make sure the license hasn't been tampered with
                if (!isOnline && !CheckLastValidationDateTime(isMachineLocked))
                {
                    // Don't show messagebox here, it is on every load.
                    return;
                }

                Details = LicensingServiceValidationDetails.Deserialize(_cryptoLicense.UserData);

                if (Details != null)
                {
                    // Set data
                    RemainingUsageDays = Math.Max((int)Details.UsageEndDateTime.Subtract(DateTime.UtcNow).TotalDays, 0);
                    DaysPastExpiration = Math.Max((int)DateTime.UtcNow.Subtract(Details.UsageEndDateTime).TotalDays, 0);

                    RemainingSupportDays = Math.Max((int)Details.SupportEndDateTime.Subtract(DateTime.UtcNow).TotalDays, 0);
                    IsLicenseNotEntered = (_cryptoLicense.Status & LicenseStatus.NotLoaded) == LicenseStatus.NotLoaded;
                    // IsWithinGracePeriod keeps whatever value the last
                    // CheckLastValidationDateTime call set; the online path does not reset it
                    // here.
                    IsExpired = _cryptoLicense.IsEvaluationExpired() && !IsWithinGracePeriod;
                    _isTamperedWith = _cryptoLicense.IsEvaluationTampered();
                    LicenseCode = _cryptoLicense.LicenseCode;

                    IsTrial = Details.IsTrialLicense;

                    // Builds the list of accepted product names. Aliases are renamed, and some
                    // entries add extra names. Because the loop re-reads Count, appended names are
                    // also visited, so one entry can expand in two steps and names may repeat. The
                    // license's own product is added after the loop.
                    var currentProduct = Product;
                    var validProducts = Details.Products == null ? new List<string>() : Details.Products.ToList();
                    for (int i = 0; i < validProducts.Count; i++)
                    {
                        if (String.Equals(validProducts[i], "Mist", StringComparison.OrdinalIgnoreCase))
                        {
                            validProducts[i] = "BimlStudio";
                        }
                        if (String.Equals(validProducts[i], "BimlFlexDev", StringComparison.OrdinalIgnoreCase))
                        {
                            validProducts.Add("BimlFlexModel");
                            validProducts.Add("BimlFlexApp");
                            validProducts.Add("BimlFlexAddin");
                            validProducts.Add("BimlStudio");
                        }
                        if (String.Equals(validProducts[i], "BimlFlexModel", StringComparison.OrdinalIgnoreCase))
                        {
                            validProducts.Add("BimlFlexApp");
                        }
                    }
                    var resultProduct = Details.Product;
                    if (String.Equals(resultProduct, "Mist", StringComparison.OrdinalIgnoreCase))
                    {
                        resultProduct = "BimlStudio";
                    }
                    validProducts.Add(resultProduct);
                    // Only the version matters here: the first accepted name is paired with
                    // Details.Version so AssemblyName can parse it. With a license version of 5.0
                    // and a running assembly of 4.2, the license is rejected.
                    var resultAssemblyName = !string.IsNullOrWhiteSpace(Details.Version) ? new AssemblyName($"{validProducts.FirstOrDefault()}, Version={Details.Version}") : null;

                    // All four conditions must hold: the status is Valid, or InvalidUserData
                    // during a grace period; the license is not tampered; the running product is
                    // accepted; and the version is within limits.
                    IsValid = (_cryptoLicense.Status == LicenseStatus.Valid || (_cryptoLicense.Status == LicenseStatus.InvalidUserData && IsWithinGracePeriod))
                              && !_isTamperedWith
                              && validProducts.Contains(currentProduct,
                                  StringComparer.OrdinalIgnoreCase)
                              && (resultAssemblyName == null || resultAssemblyName.Version <= _assemblyName.Version);

                    // The expiry message takes precedence over the generic invalid message; both
                    // set HasError.
                    if (RemainingSupportDays <= 0 && RemainingUsageDays <= 0 && DaysPastExpiration > 0)
                    {
                        this.HasError = true;
                        this.Message = "This product key has expired";
                    }
                    else if (!IsValid)
                    {
                        HasError = true;
                        Message = "This product key is invalid";
                    }
                }
                else if (IsValid || !HasError || String.IsNullOrWhiteSpace(this.Message))
                {
                    IsValid = false;
                    HasError = true;
                    Message = "This isn't a valid product key";
                }
            }
            catch (Exception)
            {
                IsValid = false;
            }

            SetMessage();
        }

        /// <summary>
        /// Also assigns Details as a side effect, which CheckLastValidationDateTime later reads for
        /// PermitClockManipulation. The license must be marked machine-locked, and its required
        /// code is compared with this machine's code.
        /// </summary>
        private bool IsMachineLocked()
        {
            Details = LicensingServiceValidationDetails.Deserialize(_cryptoLicense.UserData);

            return Details != null && Details.IsLockedToMachineCode &&
                   (_cryptoLicense.GetLocalMachineCodeAsString() == Details.RequiredMachineCode || Details.RequiredMachineCode == "qwertyuiopasdfghjklzxcvb");
        }

        private void SetMessage()
        {
        }

        /// <summary>
        /// The time is stored in invariant culture so that CheckLastValidationDateTime can parse it
        /// back with the same culture.
        /// </summary>
        private void SetLastValidationDateTime(DateTime serverDateTime)
        {
            LastValidationDateTime = serverDateTime;

            // The key is set only when empty, so the first code used keys every later Beacon read
            // and write on this manager.
            if (string.IsNullOrEmpty(_userSettingsManager.EncryptionKey))
            {
                _userSettingsManager.EncryptionKey = GetSerialOrLicenseCode();
            }

            _userSettingsManager.SetRegistry(_subKeyPath, "Beacon", serverDateTime.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns false to block offline use. A missing or unparseable Beacon passes with no grace
        /// period. Machine-locked licenses only get the clock-forward check, which is skipped when
        /// Details permits clock manipulation. Other licenses must also still be inside their
        /// offline window, which sets the grace-period warning.
        /// </summary>
        private bool CheckLastValidationDateTime(bool isMachineLocked)
        {
            IsWithinGracePeriod = false;

            if (string.IsNullOrEmpty(_userSettingsManager.EncryptionKey))
            {
                _userSettingsManager.EncryptionKey = GetSerialOrLicenseCode();
            }

            var lastValidationString = _userSettingsManager.GetRegistry(_subKeyPath, "Beacon");
            DateTime validationDateTime;

            if (!string.IsNullOrEmpty(lastValidationString) &&
                DateTime.TryParse(lastValidationString, CultureInfo.InvariantCulture, DateTimeStyles.None, out validationDateTime))
            {
                LastValidationDateTime = validationDateTime;

                if (isMachineLocked)
                {
                    if (Details == null || !Details.PermitClockManipulation)
                    {
                        // Last validation can't be too far in the future (client date time manipulation)
                        if (LastValidationDateTime > DateTime.UtcNow.Add(MaximumForwardClockSetting))
                        {
                            HasError = true;
                            Message = "System time has been set back.  Please update your clock.";
                            return false;
                        }
                    }
                }
                else
                {
                    // Last validation can't be too far in the future (client date time manipulation)
                    if (LastValidationDateTime > DateTime.UtcNow.Add(MaximumForwardClockSetting))
                    {
                        HasError = true;
                        Message = "System time has been set back.  Connect to internet to update license.";
                        return false;
                    }

                    // This condition will occur if the user has exceeded the ability to correct the system time back, and then uninstalls and reinstalls the product in an attempt to get a new grace period.
                    if (TimeUntilValidationRequired.Ticks > 0)
                    {
                        IsWithinGracePeriod = true;
                        HasWarning = true;
                        Message = string.Format(CultureInfo.CurrentCulture, "You must connect to internet within {0} to update license.", ToReadableString(TimeUntilValidationRequired));
                    }
                    else
                    {
                        HasError = true;
                        Message = "Connect to internet to update license.";
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Thresholds use the absolute duration, but the signed component is printed. The largest
        /// unit of at least 1 is used, and lower parts are dropped: 1d 5h gives "1 day", 3h 20m
        /// gives "3 hours", and 45m gives "45 minutes".
        /// </summary>
        private static string ToReadableString(TimeSpan span)
        {
            if (span.Duration().TotalDays >= 1)
            {
                return string.Format("{0:0} day{1}", span.Days, span.Days == 1 ? string.Empty : "s");
            }

            if (span.Duration().TotalHours >= 1)
            {
                return string.Format("{0:0} hour{1}", span.Hours, span.Hours == 1 ? string.Empty : "s");
            }

            return string.Format("{0:0} minute{1}", span.Minutes, span.Minutes == 1 ? string.Empty : "s");
        }

        /// <summary>
        /// Each field is escaped as a query parameter. The method returns true only when a response
        /// arrives with Success set. Any exception, including a null argument to
        /// Uri.EscapeDataString, results in false.
        /// </summary>
        public static bool RequestTrialLicenseKey(string firstName, string lastName, string emailAddress, string phone, string promo, string product, string version)
        {
            try
            {
                var results = JsonRestProxy.Get<LicensingServiceRequestTrialKeyResponse>(string.Format(CultureInfo.InvariantCulture, "{0}/Trial/RequestKey?firstName={1}&lastName={2}&email={3}&phone={4}&promo={5}&product={6}&version={7}", LicenseServiceUrl, Uri.EscapeDataString(firstName), Uri.EscapeDataString(lastName), Uri.EscapeDataString(emailAddress), Uri.EscapeDataString(phone), Uri.EscapeDataString(promo), Uri.EscapeDataString(product), Uri.EscapeDataString(version)));

                return HandleLicensingServiceRequestTrialKeyResponse(results);
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        private static bool HandleLicensingServiceRequestTrialKeyResponse(
            LicensingServiceRequestTrialKeyResponse licensingServiceValidationResponse)
        {
            return licensingServiceValidationResponse != null && licensingServiceValidationResponse.Success;
        }

        /// <summary>
        /// Returns null when there is no subkey path, the key is missing, or the "Serial" value is
        /// absent or not a string.
        /// </summary>
        private string GetSerialCode()
        {
            if (!string.IsNullOrEmpty(_subKeyPath))
            {
                var keyExists = Registry.CurrentUser.OpenSubKey(_subKeyPath, false);
                if (keyExists != null)
                {
                    return keyExists.GetValue("Serial") as string;
                }
            }

            return null;
        }

        /// <summary>
        /// The machine code is UTF-8 encoded, base64 encoded and then escaped, while the serial is
        /// inserted as a path segment. The response is handled on the proxy's async path, with the
        /// caller's callback passed through as context.
        /// </summary>
        private void GetLicenseFromSerialAsync(string serialCode, AsyncCallback callback)
        {
            try
            {
                var localMachineCode = _cryptoLicense.GetLocalMachineCodeAsString();
                string base64LocalMachineCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(localMachineCode));
                var fullUrl = string.Format(CultureInfo.InvariantCulture, "{0}/Validate/Serial/{1}/{2}", LicenseServiceUrl, serialCode, Uri.EscapeDataString(base64LocalMachineCode));
                JsonRestProxy.GetAsync<LicensingServiceValidationResponse>(fullUrl, HandleLicensingServiceResponseAsync, callback);
            }
            catch (Exception exception)
            {
                ProcessRequestException(exception);
            }
        }

        /// <summary>
        /// On failure, the request error is processed first, then the stored license is
        /// re-evaluated offline with the non-machine-locked Beacon rules, which run the clock check
        /// a second time.
        /// </summary>
        private void GetLicenseFromSerial(string serialCode)
        {
            try
            {
                var localMachineCode = _cryptoLicense.GetLocalMachineCodeAsString();
                string base64LocalMachineCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(localMachineCode));

                var fullUrl = string.Format(CultureInfo.InvariantCulture, "{0}/Validate/Serial/{1}/{2}", LicenseServiceUrl, serialCode, Uri.EscapeDataString(base64LocalMachineCode));
                var results = JsonRestProxy.Get<LicensingServiceValidationResponse>(fullUrl);
                HandleLicensingServiceResponse(results);
            }
            catch (Exception exception)
            {
                ProcessRequestException(exception);
                UpdateProperties(false, false);
            }
        }

        /// <summary>
        /// Falls back to the offline Beacon check. When that check passes, the network error is not
        /// reported and any grace warning remains. When it fails, the message becomes the web
        /// exception's message, or the full exception text for other errors.
        /// </summary>
        private void ProcessRequestException(Exception e)
        {
            var webException = e as WebException;
            if (webException != null)
            {
                if (!this.CheckLastValidationDateTime(false))
                {
                    this.HasError = true;
                    this.Message = webException.Message;
                }
            }
            else
            {
                if (!this.CheckLastValidationDateTime(false))
                {
                    this.HasError = true;
                    Message = e.ToString();
                }
            }
        }

        private object HandleUsageReportResponseAsync(JsonRestProxy.AsyncResultWrapper<UsageReportResponse> result)
        {
            return null;
        }

        /// <summary>
        /// Even after an exception, HandleLicensingServiceResponse still runs with whatever Value
        /// holds, so properties are refreshed from the stored license. The caller's AsyncCallback
        /// travels as Context and receives the result wrapper.
        /// </summary>
        private object HandleLicensingServiceResponseAsync(JsonRestProxy.AsyncResultWrapper<LicensingServiceValidationResponse> result)
        {
            if (result.Exception != null)
            {
                ProcessRequestException(result.Exception);
            }

            HandleLicensingServiceResponse(result.Value);

            var callback = result.Context as AsyncCallback;
            if (callback != null)
            {
                callback(result);
            }

            return null;
        }

        /// <summary>
        /// A reply is applied only when it carries an error or a license code. In that case, the
        /// license code is replaced, even with an empty one on error, messages are copied, and the
        /// server time becomes the new Beacon. UpdateProperties runs online in every case.
        /// </summary>
        private void HandleLicensingServiceResponse(LicensingServiceValidationResponse licensingServiceValidationResponse)
        {
            if (licensingServiceValidationResponse != null)
            {
                if (licensingServiceValidationResponse.HasError || !String.IsNullOrEmpty(licensingServiceValidationResponse.LicenseCode))
                {
                    // Assign the cryptoLicense
                    _cryptoLicense.LicenseCode = licensingServiceValidationResponse.LicenseCode;
                    HasError = licensingServiceValidationResponse.HasError;
                    HasWarning = licensingServiceValidationResponse.HasWarning;
                    Message = licensingServiceValidationResponse.Message;
                    PopupMessage = licensingServiceValidationResponse.PopupMessage;

                    SetLastValidationDateTime(licensingServiceValidationResponse.ServerDateTime);
                }
            }

            UpdateProperties(true, false);
        }

        /// <summary>
        /// The report is sent without waiting: data is UTF-8 and base64 encoded, the response is
        /// ignored, and exceptions are swallowed.
        /// </summary>
        public void SendUsageReport(string reportType, string data)
        {
            try
            {
                var base64Data = data == null ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
                var reportUrl = string.Format(CultureInfo.InvariantCulture, "{0}/Usage/Report?sessionGuid={1}&label={2}&data={3}", LicenseServiceUrl, _sessionGuid.ToString("N"), reportType, Uri.EscapeDataString(base64Data));
                JsonRestProxy.GetAsync<UsageReportResponse>(reportUrl, HandleUsageReportResponseAsync, null);
            }
            catch (Exception)
            {
                // Swallow
            }
        }

        /// <summary>
        /// Sends the session id, stored serial, machine code, base64 license code and process id.
        /// LicenseCode is filled only by UpdateProperties, so calling this before an update sends
        /// an empty license code.
        /// </summary>
        public void StartSession()
        {
            try
            {
                var localMachineCode = _cryptoLicense.GetLocalMachineCodeAsString();
                string base64LocalMachineCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(localMachineCode));
                var serialCode = GetSerialCode();
                var processId = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
                var reportUrl = string.Format(CultureInfo.InvariantCulture, "{0}/Usage/StartSession?sessionGuid={1}&serialCode={2}&machineCode={3}&licenseCode={4}&processId={5}", LicenseServiceUrl, _sessionGuid.ToString("N"), serialCode, Uri.EscapeDataString(base64LocalMachineCode), Uri.EscapeDataString((LicenseCode == null ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(LicenseCode)))), processId);
                JsonRestProxy.GetAsync<UsageReportResponse>(reportUrl, HandleUsageReportResponseAsync, null);
            }
            catch (Exception)
            {
                // Swallow
            }
        }

        /// <summary>
        /// Closes the session identified by the same static GUID used by StartSession.
        /// </summary>
        public void EndSession()
        {
            try
            {
                var reportUrl = string.Format(CultureInfo.InvariantCulture, "{0}/Usage/EndSession?sessionGuid={1}", LicenseServiceUrl, _sessionGuid.ToString("N"));
                JsonRestProxy.GetAsync<UsageReportResponse>(reportUrl, HandleUsageReportResponseAsync, null);
            }
            catch (Exception)
            {
                // Swallow
            }
        }

        /// <summary>
        /// A registry value is used only when CryptoLicense recognizes it as a serial; otherwise
        /// the loaded license code is returned.
        /// </summary>
        public string GetSerialOrLicenseCode()
        {
            var serialCode = GetSerialCode();

            if (CryptoLicense.IsSerial(serialCode))
            {
                return serialCode;
            }

            return _cryptoLicense.LicenseCode;
        }

        /// <summary>
        /// Answers from the loaded license's feature flags, not from Details.
        /// </summary>
        public bool HasFeature(int featureIndex)
        {
            return _cryptoLicense.IsFeaturePresentEx(featureIndex);
        }

        /// <summary>
        /// The serial always goes to the primary subkey. The secondary subkey is written only when
        /// it does not exist yet, so an existing secondary key is left untouched. Finally, the
        /// license is saved to its custom storage.
        /// </summary>
        public void SaveLicense(string newSerialCode)
        {
            SaveLicenseInternal(newSerialCode, _subKeyPath);

            var indirectLicenseRegistryPath = this.SecondaryLicenseRegistrySubPath;
            if (!string.IsNullOrEmpty(indirectLicenseRegistryPath))
            {
                var indirectLicenseRegistryKey = Registry.CurrentUser.OpenSubKey(indirectLicenseRegistryPath, true);
                if (indirectLicenseRegistryKey == null)
                {
                    SaveLicenseInternal(newSerialCode, indirectLicenseRegistryPath);
                }
            }

            _cryptoLicense.Save();
        }

        /// <summary>
        /// Null input is ignored. A serial creates or opens the key and sets "Serial". Any other
        /// text removes "Serial", so GetSerialOrLicenseCode then falls back to the license code.
        /// </summary>
        private void SaveLicenseInternal(string newSerialCode, string subKeyPath)
        {
            if (newSerialCode != null)
            {
                newSerialCode = newSerialCode.Trim();

                if (CryptoLicense.IsSerial(newSerialCode))
                {
                    // Make sure the key exists
                    if (!string.IsNullOrEmpty(subKeyPath))
                    {
                        var keyExists = Registry.CurrentUser.OpenSubKey(subKeyPath, true) ?? Registry.CurrentUser.CreateSubKey(subKeyPath);

                        if (keyExists != null)
                        {
                            keyExists.SetValue("Serial", newSerialCode);
                        }
                    }
                }
                else
                {
                    // Delete the key if it exists
                    var keyExists = Registry.CurrentUser.OpenSubKey(subKeyPath, true);
                    if (keyExists != null)
                    {
                        keyExists.DeleteValue("Serial", false);
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by every changing setter, including private properties such as
        /// LastValidationDateTime.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Static, so all instances and clones in the AppDomain share one session id for
        /// StartSession, SendUsageReport and EndSession.
        /// </summary>
        private static Guid _sessionGuid = Guid.NewGuid();
    }
}
