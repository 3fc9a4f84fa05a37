/*
 * A change-notifying view model holding the product assembly, license key, plugin list and display
 * flags for the account views. Each setter raises PropertyChanged only when the new value differs
 * from the stored one. The read-only properties are computed again on every get from
 * ProductAssembly and LicenseKey. For that reason, the ProductAssembly setter also raises the
 * names of its derived properties. The model subscribes to the current license key's own change
 * event so that it can re-announce ProductFeatures.
 */
namespace Ixvatro.Windows.Controls.Dialogs.Account
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Ixvatro.Utility.LicenseKeys;

    [ExcludeFromCodeCoverage]
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1126:PrefixCallsCorrectly", Justification = "Broken in Visual Studio 2015; VS 2017 doesn't alias OnPropertyChanged when GetType is evoked. See https://github.com/StyleCop/StyleCopVSIX/issues/245 for more info.")]
    public class AccountViewModel : INotifyPropertyChanged
    {

        #region Constructor

        /// <summary>
        /// Both lists start visible. The string properties start null and the bool flags start
        /// false.
        /// </summary>
        public AccountViewModel()
        {
            this.ShowFeaturesList = Visibility.Visible;
            this.ShowPluginList = Visibility.Visible;
        }

        #endregion

        #region Public Properties

        private string _updatesUrl;
        public string UpdatesUrl
        {
            get { return this._updatesUrl; }
            set
            {
                // Strings compare by value here, so assigning equal text raises no notification.
                if (this._updatesUrl != value)
                {
                    this._updatesUrl = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private string _tipsUrl;
        public string TipsUrl
        {
            get { return this._tipsUrl; }
            set
            {
                if (this._tipsUrl != value)
                {
                    this._tipsUrl = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private Assembly _productAssembly;
        public Assembly ProductAssembly
        {
            get { return this._productAssembly; }
            set
            {
                if (this._productAssembly != value)
                {
                    this._productAssembly = value;
                    // Each derived read-only property depends on ProductAssembly, so each one is
                    // raised by name for bindings to read it again.
                    this.OnPropertyChanged();
                    this.OnPropertyChanged(nameof(this.ProductAssemblyName));
                    this.OnPropertyChanged(nameof(this.ProductName));
                    this.OnPropertyChanged(nameof(this.ProductDisplayName));
                    this.OnPropertyChanged(nameof(this.ImagePath));
                }
            }
        }

        private LicenseKey _licenseKey;
        public LicenseKey LicenseKey
        {
            get { return this._licenseKey; }
            set
            {
                if (this._licenseKey != value)
                {
                    // Detaches from the old key before attaching to the new one. This stops a
                    // replaced key from raising ProductFeatures on this model.
                    if (this._licenseKey != null)
                    {
                        this._licenseKey.PropertyChanged -= this.LicenseKeyOnPropertyChanged;
                    }

                    this._licenseKey = value;
                    if (this._licenseKey != null)
                    {
                        this._licenseKey.PropertyChanged += this.LicenseKeyOnPropertyChanged;
                    }                    

                    this.OnPropertyChanged();
                }
            }
        }

        private void LicenseKeyOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the final identifier, "BimlFlexFeatureMode", without reading
            // LicenseKey at runtime. Changes to any other property of the key are ignored.
            if (e.PropertyName == nameof(this.LicenseKey.BimlFlexFeatureMode))
            {
                this.OnPropertyChanged(nameof(this.ProductFeatures));
            }
        }

        /// <summary>
        /// Reads through LicenseKey on every get, so it needs a non-null key.
        /// </summary>
        public Stream EulaStream
        {
            get { return this.LicenseKey.EulaStream; }
        }

        public IEnumerable<string> ProductFeatures
        {
            get
            {
                // Returns null when the key, its details, or its feature list is null. Otherwise
                // it returns a new list of non-blank descriptions; for example, descriptions "A",
                // " " and null give ["A"]. Consumers such as SerializeStringList treat null and
                // empty alike.
                return this.LicenseKey == null || this.LicenseKey.Details == null || this.LicenseKey.Details.ProductFeatures == null
                    ? null
                    : this
                        .LicenseKey
                        .Details
                        .ProductFeatures
                        .Where(i => !string.IsNullOrWhiteSpace(i.Description))
                        .Select(i => i.Description)
                        .ToList();
            }
        }

        private Visibility _showFeaturesList;
        public Visibility ShowFeaturesList
        {
            get { return this._showFeaturesList; }
            set
            {
                if (this._showFeaturesList != value)
                {
                    this._showFeaturesList = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stores the sequence that was passed in. The change check compares references, so
        /// changing the contents of the same sequence raises nothing.
        /// </summary>
        private IEnumerable<string> _pluginAssemblies;
        public IEnumerable<string> PluginAssemblies
        {
            get { return this._pluginAssemblies; }
            set
            {
                if (this._pluginAssemblies != value)
                {
                    this._pluginAssemblies = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private Visibility _showPluginList;
        public Visibility ShowPluginList
        {
            get { return this._showPluginList; }
            set
            {
                if (this._showPluginList != value)
                {
                    this._showPluginList = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private bool _hideBitLevel;
        public bool HideBitLevel
        {
            get { return this._hideBitLevel; }
            set
            {
                if (this._hideBitLevel != value)
                {
                    this._hideBitLevel = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private bool _hideLicenseCountdown;
        public bool HideLicenseCountdown
        {
            get { return this._hideLicenseCountdown; }
            set
            {
                if (this._hideLicenseCountdown != value)
                {
                    this._hideLicenseCountdown = value;
                    this.OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Read-Only Properties 

        /// <summary>
        /// Computed on each get, so a null ProductAssembly makes this property and every property
        /// built on it fail.
        /// </summary>
        public AssemblyName ProductAssemblyName
        {
            get { return this.ProductAssembly.GetName(); }
        }

        public string ProductName
        {
            get { return this.ProductAssemblyName.Name; }
        }

        public string ProductDisplayName
        {
            get
            {
                // Bitness comes from the process, not the operating system, so a 32-bit process on
                // 64-bit Windows shows " (32-bit)". For example, "Tool" in a 64-bit process gives
                // "Ixvatro Tool 2022 (64-bit)", or "Ixvatro Tool 2022" when HideBitLevel is true.
                string bitLevel = this.HideBitLevel ? "" : (Environment.Is64BitProcess ? " (64-bit)" : " (32-bit)");
                return $"Ixvatro {this.ProductName} 2022{bitLevel}";
            }
        }

        /// <summary>
        /// For example, ProductName "Tool" gives "/Images/Tool/ToolFullLogo.png".
        /// </summary>
        public string ImagePath
        {
            get { return $"/Images/{this.ProductName}/{this.ProductName}FullLogo.png"; }
        }

        #endregion

        #region INotifyPropertyChanged Member

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the relevant property that has changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The event is null when nothing is subscribed. CallerMemberName fills in the calling
            // property's name when no name is passed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
