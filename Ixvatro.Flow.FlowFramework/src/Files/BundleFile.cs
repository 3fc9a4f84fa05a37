/*
 * Opens a zipped bundle, merges its manifest entries into one parsed BundleRoot, and turns each
 * entry listed there into an in-memory, read-only file object that is sorted into a category
 * collection by its extension. The constructor sets the manifest name, creates every collection
 * and then calls Load. Load reads the archive stream, parses the manifests, builds the files,
 * collects executable and toggleable scripts, extension points and settings, applies setting
 * values that depend on the licence mode, and finally reads the version from an entry name. Reload
 * follows the same path, but it reuses existing file objects that match by path and clears the
 * derived collections first. Settings are written to SettingsFilePath as a JSON array and read
 * back with JavaScriptSerializer, which can also switch the build actions of toggleable scripts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using Ionic.Zip;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Windows.Controls;

namespace Ixvatro.Flow.FlowFramework.Files {
    /// <summary>
    /// Exposes a single archive as a library of files. It keeps two dictionaries in step so that a
    /// BimlFile can be traced to its manifest entry and an entry can be traced back to its file.
    /// </summary>
    public class BundleFile : LibraryBase, IBundleFile {
        /// <summary>
        /// Namespace passed to AstParser.Parse when the merged manifest texts are parsed into a
        /// BundleRoot.
        /// </summary>
        private const string BundleNamespace = "http://schemas.ixvatro.com/Bundle.xsd";

        /// <summary>
        /// Backing list for the BimlFiles override. Only BimlFile entries with Public visibility
        /// are added here, while AllBimlFiles receives every BimlFile.
        /// </summary>
        private readonly ObservableCollection<BimlFile> _bimlFiles;
        /// <summary>
        /// Filled by AddFile and ReloadFile. When a reload drops a BimlFile from the bundle, its
        /// pair is removed here.
        /// </summary>
        private readonly Dictionary<BimlFile, BundleFileEntry> _bimlFileMapping;
        /// <summary>
        /// Reverse lookup from manifest entry to file object. ReloadFiles clears it and then
        /// refills it. GetFile reads it, and DeserializeSettings uses it to reach toggleable script
        /// files.
        /// </summary>
        private readonly Dictionary<BundleFileEntry, FileBase> _bundleFileEntryMapping;
        /// <summary>
        /// Read from the archive alongside the chosen manifest and placed first in the merged
        /// manifest text.
        /// </summary>
        public const string CommonManifestFileName = "bundle.common.manifest";
        /// <summary>
        /// Read after the common manifest and before the chosen one.
        /// </summary>
        public const string VersionManifestFileName = "bundle.version.manifest";
        /// <summary>
        /// Chosen manifest when no debug flag or explicit name is given.
        /// </summary>
        public const string DefaultManifestFileName = "bundle.manifest";
        /// <summary>
        /// Chosen manifest when the bundle is opened in debug mode.
        /// </summary>
        public const string DebugManifestFileName = "bundle.debug.manifest";

        /// <summary>
        /// Optional. When it is null, a failure to obtain the bundle stream is not reported
        /// anywhere.
        /// </summary>
        private ValidationReporter _validationReporter;
        /// <summary>
        /// Selects the debug manifest. When true, it also makes GetBundleStream always go through
        /// the provider instead of the file system.
        /// </summary>
        private bool _isDebug;
        private string _settingsFilePath;
        private LicenseKey _licenseKey;

        public const string SettingsFileExtension = ".settings";
        /// <summary>
        /// Result of the password check. Null means the check has not run yet. Once set, the value
        /// is reused for the lifetime of the object, even if FilePath changes.
        /// </summary>
        private bool? _cachedHasSecret;

        /// <summary>
        /// Stays null when no stream is available or the feature mode is None, because Load then
        /// skips parsing.
        /// </summary>
        public BundleRoot BundleRoot { get; private set; }
        /// <summary>
        /// Fixed by the constructor. It decides which manifest entry is merged after the common and
        /// version manifests.
        /// </summary>
        public string ManifestFileName { get; private set; }
        public VulcanCollection<ITextFile> Files { get; private set; }
        public VulcanCollection<BimlFile> AllBimlFiles { get; private set; }

        /// <summary>
        /// Uses the default manifest and no validation reporter.
        /// </summary>
        public BundleFile(string path) : this(path, DefaultManifestFileName, null) {}
        public BundleFile(string path, ValidationReporter validationReporter) : this(path, DefaultManifestFileName, validationReporter) {}

        /// <summary>
        /// The debug flag picks the debug manifest and is passed through, so it is already set
        /// before Load runs.
        /// </summary>
        public BundleFile(string path, bool isDebug) : this(path, (isDebug) ? DebugManifestFileName : DefaultManifestFileName, null, isDebug) {
            _isDebug = isDebug;
        }

        public BundleFile(string path, bool isDebug, ValidationReporter validationReporter) : this(path, (isDebug) ? DebugManifestFileName : DefaultManifestFileName, validationReporter, isDebug) {
            _isDebug = isDebug;
        }

        /// <summary>
        /// Takes an explicit manifest name and always loads in non-debug mode.
        /// </summary>
        public BundleFile(string path, string manifestFileName, ValidationReporter validationReporter) : this(path, manifestFileName, validationReporter, false) {}

        /// <summary>
        /// The order of steps matters. Collections must exist before Load fills them, FilePath must
        /// be set before GetBundleStream and HasSecret read it, and the licence key must be
        /// captured before BundleFeatureMode is consulted during loading.
        /// </summary>
        private BundleFile(string path, string manifestFileName, ValidationReporter validationReporter, bool isDebug) : base(path) {
            _isDebug = isDebug;
            _validationReporter = validationReporter;
            ManifestFileName = manifestFileName;

            BundleExtensionPoints = new ObservableCollection<BundleExtensionPoint>();
            ExpandableScripts = new ObservableCollection<BundleFileEntry>();
            ToggleScripts = new ObservableCollection<BundleFileEntry>();

            Settings = new VulcanCollection<BundleSettingBase>();
            Files = new VulcanCollection<ITextFile>();
            AllBimlFiles = new VulcanCollection<BimlFile>();

            _bimlFiles = new ObservableCollection<BimlFile>();
            _bimlFileMapping = new Dictionary<BimlFile, BundleFileEntry>();
            _bundleFileEntryMapping = new Dictionary<BundleFileEntry, FileBase>();
            
            FilePath = path;

            // The licence key is captured once here, and BundleFeatureMode reads it on every call.
            _licenseKey = LicensedFeatureManager.GetInstance().LicenseKey;

            ConfigureLicensing();

            Load();

            // Make the Bundle Settings easily available to the Biml View.
            DefaultTemplateHost.BimlFlexBundle = this;
        }

        /// <summary>
        /// Falls back to Unlicensed when no licence key was available at construction.
        /// </summary>
        public BundleFeatureMode BundleFeatureMode {
            get {
                if (_licenseKey != null) {
                    return _licenseKey.BimlFlexFeatureMode;
                }
                return BundleFeatureMode.Unlicensed;
            }
        }

        public override ObservableCollection<BimlFile> BimlFiles {
            get { return _bimlFiles; }
        }

        /// <summary>
        /// Has no effect when the value is unchanged. Otherwise it raises the change notification
        /// and then re-reads the settings file, which only happens in Licensed or Trial mode.
        /// </summary>
        public string SettingsFilePath {
            get { return _settingsFilePath; }
            set {
                if (_settingsFilePath != value) {
                    string old = _settingsFilePath;
                    _settingsFilePath = value;
                    VulcanOnPropertyChanged("SettingsFilePath", old, _settingsFilePath);

                    ReloadSettings();
                }
            }
        }

        public ObservableCollection<BundleExtensionPoint> BundleExtensionPoints { get; private set; }

        public ObservableCollection<BundleFileEntry> ToggleScripts { get; private set; }

        public ObservableCollection<BundleFileEntry> ExpandableScripts { get; private set; }

        /// <summary>
        /// Merges up to three manifests in a fixed order: common, version, then the chosen one.
        /// Entries that are missing or empty are skipped. The result is null when none of the three
        /// has text.
        /// </summary>
        private BundleRoot GetBundleRoot(ZipFile zipFile) {
            string commonManifestText = GetZipFileText(zipFile, CommonManifestFileName);
            string versionManifestText = GetZipFileText(zipFile, VersionManifestFileName);
            string manifestText = GetZipFileText(zipFile, ManifestFileName);

            List<string> bundleText = new List<string>();
            if (!String.IsNullOrEmpty(commonManifestText)) bundleText.Add(commonManifestText);
            if (!String.IsNullOrEmpty(versionManifestText)) bundleText.Add(versionManifestText);
            if (!String.IsNullOrEmpty(manifestText)) bundleText.Add(manifestText);

            if (bundleText.Count > 0) {
                return (BundleRoot)AstParser.Parse(bundleText, BundleNamespace, typeof(BundleRoot));
            }

            return null;
        }

        private void ConfigureLicensing() {
            var bundleFeatureMode = BundleFeatureMode;
        }

        /// <summary>
        /// Unlicensed mode first tries a locked-settings value carried in the licence details. If
        /// that is absent or blank, it falls back to fixed trial values. Every other mode restores
        /// values from the settings file.
        /// </summary>
        private void ConfigureLicensedSettings() {
            if (BundleFeatureMode == BundleFeatureMode.Unlicensed) {
                if (_licenseKey != null && _licenseKey.Details != null && _licenseKey.Details.ProductFeatures != null) {
                    var lockedSettings = _licenseKey.Details.ProductFeatures.FirstOrDefault(i => i.FeatureName == "BimlFlex.bimlb" && i.Key == "LockedSettings");
                    if (lockedSettings != null && !string.IsNullOrWhiteSpace(lockedSettings.Value)) {
                        // In Unlicensed mode DeserializeSettings does not assign setting values,
                        // but it still applies a ToggledOffFiles list to script build actions.
                        DeserializeSettings(lockedSettings.Value);
                    } else {
                        RestoreTrialSettings();
                    }
                } else {
                    RestoreTrialSettings();
                }
            } else {
                RestoreSettings();
            }
        }


        /// <summary>
        /// Re-runs the licence-dependent setup whenever the licence key reports a change to its
        /// feature mode.
        /// </summary>
        private void LicenseKey_OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "BimlFlexFeatureMode") {
                ConfigureLicensing();
                ConfigureLicensedSettings();
            }
        }

        /// <summary>
        /// Does nothing when the feature mode is None. When there is no stream at all, it reports
        /// an error if a reporter exists.
        /// </summary>
        private void Load() {
            Stream zipStream = GetBundleStream();
            if (zipStream != null) {
                ConfigureLicensing();

                if (BundleFeatureMode != BundleFeatureMode.None) {
                    using (var zipFile = ZipFile.Read(zipStream)) {
                        // The password has to be set before any entry is extracted, because every
                        // extraction below goes through this archive object.
                        if (HasSecret()) {
                            zipFile.Password = "BUNDLE_ZIP_PASSWORD";
                        }

                        BundleRoot = GetBundleRoot(zipFile);
                        BundleRoot.BundleFile = this;

                        // Must run before ConfigureLicensedSettings. DeserializeSettings relies on
                        // the entry-to-file mapping built here, on ToggleScripts, and on Settings
                        // filled by LoadSettings.
                        LoadFiles(zipFile, BundleRoot);

                        LoadExpandableScripts(BundleRoot);
                        LoadExtensionPoints(BundleRoot);
                        LoadSettings(BundleRoot);

                        ConfigureLicensedSettings();

                        LoadVersionFromFile(zipFile, BundleRoot);
                    }
                }
            } else if (_validationReporter != null) {
                _validationReporter.Report(Severity.Error, "Unable to load bundle file: '{0}'", FilePath);
            }
        }

        /// <summary>
        /// Parses the version from an entry name. For example, "bundle.1.2.3.version" splits into 5
        /// parts, giving major 1, minor 2 and build 3. "bundle.1.2.3.4.version" splits into 6 parts
        /// and also sets revision 4. Any other part count is ignored. A part that is not a number,
        /// or that does not fit in an int, ends the parsing quietly, and any fields assigned before
        /// it keep their values.
        /// </summary>
        private BundleRoot LoadVersionFromFile(ZipFile zipFile, BundleRoot bundleRoot) {
            if (bundleRoot != null) {
                try {
                    // Takes the first matching entry in archive order. Later version entries are
                    // ignored.
                    var versionFile = zipFile.Entries.FirstOrDefault(x => x.FileName.StartsWith("bundle.") && x.FileName.EndsWith(".version"));
                    if (versionFile != null) {
                        var versionParts = versionFile.FileName.Split(new[] { '.' });
                        if (versionParts.Length == 5 || versionParts.Length == 6) {
                            bundleRoot.VersionMajor = Convert.ToInt32(versionParts[1]);
                            bundleRoot.VersionMinor = Convert.ToInt32(versionParts[2]);
                            bundleRoot.VersionBuild = Convert.ToInt32(versionParts[3]);

                            if (versionParts.Length == 6) {
                                bundleRoot.VersionRevision = Convert.ToInt32(versionParts[4]);
                            }
                        }
                    }
                }
                catch (NullReferenceException) { }
                catch (FormatException) { }
                catch (OverflowException) { }
            }

            // Returns the same root it was given.
            return bundleRoot;
        }

        /// <summary>
        /// Rebuilds everything from the archive while keeping file objects whose paths still exist.
        /// base.Reload runs in every case, even when no stream could be opened.
        /// </summary>
        public override void Reload() {
            Stream zipStream = GetBundleStream();
            if (zipStream != null) {
                ConfigureLicensing();

                if (BundleFeatureMode != BundleFeatureMode.None) {
                    using (var zipFile = ZipFile.Read(zipStream)) {
                        if (HasSecret()) {
                            zipFile.Password = "BUNDLE_ZIP_PASSWORD";
                        }

                        BundleRoot = GetBundleRoot(zipFile);
                        BundleRoot.BundleFile = this;

                        // Updates existing files in place and adds or removes others, instead of
                        // recreating all of them.
                        ReloadFiles(zipFile, BundleRoot);

                        // Cleared first because LoadExpandableScripts appends.
                        ExpandableScripts.Clear();
                        // ToggleScripts is filled by the same append-only pass, so it must be
                        // cleared too.
                        ToggleScripts.Clear();
                        LoadExpandableScripts(BundleRoot);
                        
                        // LoadExtensionPoints appends, so the old extension points are cleared
                        // first to avoid duplicates.
                        BundleExtensionPoints.Clear();
                        LoadExtensionPoints(BundleRoot);
                        
                        // The setting objects come from the newly parsed root. The
                        // licensed-settings step below then puts the stored values back on top of
                        // the manifest defaults.
                        Settings.Clear();
                        LoadSettings(BundleRoot);
                        
                        ConfigureLicensedSettings();

                        LoadVersionFromFile(zipFile, BundleRoot);
                    }
                }
            } else if (_validationReporter != null) {
                _validationReporter.Report(Severity.Error, "Unable to load bundle file: '{0}'", FilePath);
            }

            base.Reload();
        }

        /// <summary>
        /// Only Licensed and Trial modes read the settings file. In all other modes the current
        /// values are left unchanged.
        /// </summary>
        public void ReloadSettings() {
            var bundleFeatureMode = BundleFeatureMode;

            if (bundleFeatureMode == BundleFeatureMode.Licensed || bundleFeatureMode == BundleFeatureMode.Trial) {
                RestoreSettings();
            }
        }

        /// <summary>
        /// Flattens the nested categories into the single Settings collection, parent settings
        /// first and then each child category depth-first.
        /// </summary>
        private void LoadSettings(BundleRoot bundleRoot) {
            foreach (BundleSettingCategory category in bundleRoot.SettingCategories) {
                LoadSettingsCategory(category);
            }
        }

        /// <summary>
        /// Any failure is swallowed, including a null SettingsFilePath or a write error, so callers
        /// get no signal that saving failed.
        /// </summary>
        public void SaveSettings() {
            try {
                File.WriteAllText(SettingsFilePath, SerializeSettings());
            } catch (Exception) {}
        }

        /// <summary>
        /// A missing file leaves the current values unchanged. Errors are swallowed. Malformed JSON
        /// throws before any value is applied, but a failure inside SetValue can leave earlier
        /// settings already updated.
        /// </summary>
        public void RestoreSettings() {
            try {
                if (File.Exists(SettingsFilePath)) {
                    DeserializeSettings(File.ReadAllText(SettingsFilePath));
                }
            } catch (Exception) {}
        }

        /// <summary>
        /// Assigns fixed values by setting name. Settings with any other name keep their current
        /// values. Both spellings of the customer identifier name are matched.
        /// </summary>
        private void RestoreTrialSettings() {
            try {
                foreach (BundleSettingBase option in Settings) {
                    switch (option.Name) {
                        case "CustomerUID":
                        case "CustomerUid":
                            option.SetValue("00000000-0000-0000-0000-000000000001");
                            break;
                        case "Server":
                            option.SetValue("database.demo.example");
                            break;
                        case "Database":
                            option.SetValue("BimlFlex");
                            break;
                        case "Provider":
                            option.SetValue("SQLNCLI11");
                            break;
                        case "Authentication":
                            option.SetValue("WindowsAuthentication");
                            break;
                        case "UserId":
                            option.SetValue("");
                            break;
                        case "Password":
                            option.SetValue("");
                            break;
                        case "RememberPassword":
                            option.SetValue(true);
                            break;
                        case "IsUserConnectionMode":
                            option.SetValue(false);
                            break;
                        case "IsUserMode":
                            option.SetValue(false);
                            break;
                        case "Version":
                            option.SetValue("Version 1");
                            break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the JSON array by hand, one object per setting, with Namespace, Name and a value
        /// supplied by GetJsonValue. The first flag places a comma before every object except the
        /// first. An empty Settings collection produces an opening bracket, a blank line and a
        /// closing bracket, which reads back as an empty list.
        /// </summary>
        private string SerializeSettings() {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("[");

            bool first = true;
            foreach (var setting in Settings) {
                if (!first) sb.AppendLine(",");

                first = false;

                sb.AppendLine("    {");
                sb.AppendLine("        \"Namespace\": \"" + setting.Namespace + "\",");
                sb.AppendLine("        \"Name\": \"" + setting.Name + "\",");
                sb.AppendLine("        \"Value\": " + setting.GetJsonValue());
                sb.Append("    }");
            }

            sb.AppendLine();
            sb.AppendLine("]");

            return sb.ToString();
        }

        /// <summary>
        /// Target shape for JavaScriptSerializer. Value is typed as object, so numbers, booleans
        /// and strings keep the types the serializer gives them.
        /// </summary>
        private class JsonSetting {
            public string Namespace { get; set; }
            public string Name { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// Applies each JSON entry to the matching setting. Entries with no match are skipped.
        /// Values are assigned only when the feature mode is neither Unlicensed nor None. A null
        /// result from the serializer, such as when the text is null JSON, makes the foreach throw.
        /// </summary>
        private void DeserializeSettings(string settingsFileContents) {
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var settings = serializer.Deserialize<List<JsonSetting>>(settingsFileContents);
            foreach (var m in settings) {
                // A setting with a null Namespace also matches a JSON entry whose namespace is
                // blank. Otherwise, both namespace and name must be equal.
                var option = Settings.FirstOrDefault(i => ((i.Namespace == null && String.IsNullOrWhiteSpace(m.Namespace)) || i.Namespace == m.Namespace) && i.Name == m.Name);
                if (option != null) {
                    switch (BundleFeatureMode) {
                        case BundleFeatureMode.Unlicensed:
                        case BundleFeatureMode.None:
                            break;
                        default:
                            option.SetValue(m.Value);
                            break;
                    }

                    // ToggledOffFiles is a list separated by "|". For example, "a.biml|b.biml"
                    // sets those two toggleable scripts to Reference and every other toggleable
                    // script to Build. The values are compared with the entry names as written in
                    // the manifest. A blank value leaves all build actions unchanged.
                    if (m.Name == "ToggledOffFiles" && m.Value != null) {
                        string toggledOffFilesString = m.Value.ToString();
                        if (!string.IsNullOrWhiteSpace(toggledOffFilesString)) {
                            string[] toggledOffFiles = toggledOffFilesString.Split(new string[] {"|"}, StringSplitOptions.RemoveEmptyEntries);

                            foreach (var script in ToggleScripts) {
                                FileBase scriptFile;
                                // Scripts without a mapped file are skipped, as are scripts whose
                                // mapped file is not a BimlFile.
                                if (_bundleFileEntryMapping.TryGetValue(script, out scriptFile)) {
                                    BimlFile typedScriptFile = scriptFile as BimlFile;
                                    if (typedScriptFile != null) {
                                        if (toggledOffFiles.Contains(script.Name)) {
                                            typedScriptFile.BuildAction = BuildAction.Reference;
                                        } else {
                                            typedScriptFile.BuildAction = BuildAction.Build;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through the child categories, so settings at any depth end up in one list.
        /// </summary>
        private void LoadSettingsCategory(BundleSettingCategory category) {
            foreach (BundleSettingBase setting in category.Settings) {
                Settings.Add(setting);
            }

            foreach (var childCategory in category.Categories) {
                LoadSettingsCategory(childCategory);
            }
        }

        /// <summary>
        /// Gives each extension point a back reference to this bundle before adding it to the flat
        /// list.
        /// </summary>
        private void LoadExtensionPoints(BundleRoot bundleRoot) {
            foreach (var category in bundleRoot.ExtensionPointCategories) {
                foreach (var extensionPoint in category.ExtensionPoints) {
                    extensionPoint.BundleFile = this;

                    BundleExtensionPoints.Add(extensionPoint);
                }
            }
        }

        /// <summary>
        /// The two checks are independent, so one entry can appear in both ExpandableScripts and
        /// ToggleScripts.
        /// </summary>
        private void LoadExpandableScripts(BundleRoot bundleRoot) {
            foreach (BundleFileEntry file in bundleRoot.Files) {
                if (file.IsExecutable) {
                    ExpandableScripts.Add(file);
                }
                
                if (file.IsBuildActionEditable) {
                    ToggleScripts.Add(file);
                }
            }
        }

        /// <summary>
        /// Only Public entries (the default) go into the category collection. Internal entries are
        /// still added to Files and the mappings by the caller.
        /// </summary>
        private void AddToCollection<T>(ObservableCollection<T> collection, T item, BundleFileEntryVisibility visibility) {
            // Internal visibility, and any value not listed here, keeps the item out of the
            // category collection.
            switch (visibility) {
                case BundleFileEntryVisibility.Public:
                    collection.Add(item);
                    break;
                case BundleFileEntryVisibility.Internal:
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns null for an entry with no mapped file, such as an entry whose archive content
        /// was missing.
        /// </summary>
        public FileBase GetFile(BundleFileEntry bundleFileEntry) {
            FileBase file = null;
            _bundleFileEntryMapping.TryGetValue(bundleFileEntry, out file);

            return file;
        }

        /// <summary>
        /// Clears the entry mapping, drops files whose paths no longer appear in the new manifest,
        /// and then updates or adds a file for each current entry. The mapping is rebuilt by
        /// ReloadFile and AddFile.
        /// </summary>
        private void ReloadFiles(ZipFile zipFile, BundleRoot bundleRoot) {
            _bundleFileEntryMapping.Clear();

            // Remove Files that are no longer present in the version of the BundleFile being reloaded 
            foreach (ITextFile oldFile in Files.ToList()) {
                // Paths are compared with ordinal, case-sensitive equality against the same
                // combination that AddFile used to build them.
                if (!bundleRoot.Files.Any(i => oldFile.FilePath == Path.Combine(FilePath, i.Name))) {
                    Files.Remove(oldFile);

                    var bimlFile = oldFile as BimlFile;
                    if (bimlFile != null) {
                        BimlFiles.Remove(bimlFile);
                        AllBimlFiles.Remove(bimlFile);
                        _bimlFileMapping.Remove(bimlFile);
                    }
                }
            }

            foreach (BundleFileEntry bundleFileEntry in bundleRoot.Files) {
                string fileName = bundleFileEntry.Name;
                string fileContents = GetZipFileText(zipFile, fileName);
                string extension = Path.GetExtension(fileName).ToLowerInvariant();
                string name = Path.GetFileName(fileName);
                string filePath = Path.Combine(FilePath, fileName);
                
                // A file whose path already exists is updated in place, which keeps the same
                // object for anything already holding it. All other entries get a new file object.
                if (Files.Any(i => i.FilePath == filePath)) {
                    ReloadFile(bundleFileEntry, fileContents, extension, name, filePath);
                } else {
                    AddFile(bundleFileEntry, fileContents, extension, name, filePath);
                }
            }
        }

        /// <summary>
        /// Used on first load, when the collections are empty, so every entry is added without
        /// checking for an existing file.
        /// </summary>
        private void LoadFiles(ZipFile zipFile, BundleRoot bundleRoot) {
            foreach (BundleFileEntry bundleFileEntry in bundleRoot.Files) {
                string fileName = bundleFileEntry.Name;
                string fileContents = GetZipFileText(zipFile, fileName);
                string extension = Path.GetExtension(fileName).ToLowerInvariant();
                string name = Path.GetFileName(fileName);
                string filePath = Path.Combine(FilePath, fileName);

                AddFile(bundleFileEntry, fileContents, extension, name, filePath);
            }
        }

        /// <summary>
        /// Updates the text of an existing file, casting it to the type that AddFile created for
        /// the same extension. Null contents, meaning the entry is absent from the archive, leave
        /// the file untouched and do not restore its mapping, so GetFile then returns null for that
        /// entry.
        /// </summary>
        private void ReloadFile(BundleFileEntry bundleFileEntry, string fileContents, string extension, string fileName, string filePath) {
            if (fileContents != null) {
                FileBase file = Files.FirstOrDefault(i => i.FilePath == filePath) as FileBase;

                if (file != null) {
                    // The ".schemagraph.bimldoc" suffix is checked before the ".bimldoc" branch,
                    // so those documents are handled as BimlFile.
                    if (extension == ".biml" || extension == ".bimlt" || (filePath != null && filePath.EndsWith(".schemagraph.bimldoc", StringComparison.OrdinalIgnoreCase))) {
                        BimlFile bimlFile = (BimlFile)file;
                        bimlFile.Text = fileContents;
                        // Reset after the new text is assigned, so that reloaded content is not
                        // treated as an unsaved edit.
                        bimlFile.IsDirty = false;
                        _bimlFileMapping[bimlFile] = bundleFileEntry;
                        _bundleFileEntryMapping[bundleFileEntry] = bimlFile;
                    } else if (extension == ".bimlfx") {
                        GenericFile bimlFxFile = (GenericFile)file;
                        bimlFxFile.StaticText = fileContents;
                        _bundleFileEntryMapping[bundleFileEntry] = bimlFxFile;
                    } else if (extension == ".bimlproj") {
                        ConfigurationFile configurationFile = (ConfigurationFile)file;
                        configurationFile.Text = fileContents;
                        configurationFile.IsDirty = false;
                        _bundleFileEntryMapping[bundleFileEntry] = configurationFile;
                    } else if (extension == ".bimldoc") {
                        GenericFile bimlDocFile = (GenericFile)file;
                        bimlDocFile.StaticText = fileContents;
                        _bundleFileEntryMapping[bundleFileEntry] = bimlDocFile;
                    } else if (extension == ".cs" || extension == ".vb") {
                        GenericFile scriptFile = (GenericFile)file;
                        scriptFile.StaticText = fileContents;
                        _bundleFileEntryMapping[bundleFileEntry] = scriptFile;
                    } else if (extension == ".bspcap") {
                        BimlScriptPrecompiledAssemblyPackageFile bspcapFile = (BimlScriptPrecompiledAssemblyPackageFile)file;
                        bspcapFile.StaticText = fileContents;
                        _bundleFileEntryMapping[bundleFileEntry] = bspcapFile;
                    } else {
                        GenericFile genericFile = (GenericFile)file;
                        genericFile.StaticText = fileContents;
                        _bundleFileEntryMapping[bundleFileEntry] = genericFile;
                    }
                }
            }
        }

        /// <summary>
        /// Add File to corresponding set based on the bundle entry, add to the collection of all files, map the file to the corresponding entry so that build action can be changed
        /// </summary>
        private FileBase AddFile(BundleFileEntry bundleFileEntry, string fileContents, string extension, string fileName, string filePath) {
            FileBase file = null;
            if (fileContents != null) {
                if (extension == ".biml" || extension == ".bimlt" || (filePath != null && filePath.EndsWith(".schemagraph.bimldoc", StringComparison.OrdinalIgnoreCase))) {
                    var bimlFile = new BimlFile(XmlIRDocumentType.Source);
                    file = bimlFile;
                    bimlFile.ParentBundleFile = this;
                    bimlFile.FilePath = filePath;
                    // Only an explicit Reference entry becomes Reference. Every other build action
                    // value becomes Build.
                    bimlFile.BuildAction = bundleFileEntry.BuildAction == BundleFileEntryBuildAction.Reference ? BuildAction.Reference : BuildAction.Build;
                    bimlFile.Text = fileContents;
                    bimlFile.IsDirty = false;
                    // Only BimlFile entries with Public visibility reach BimlFiles. AllBimlFiles
                    // and Files receive every BimlFile.
                    AddToCollection(BimlFiles, bimlFile, bundleFileEntry.FileEntryVisibility);
                    _bimlFileMapping[bimlFile] = bundleFileEntry;
                    AllBimlFiles.Add(bimlFile);
                    Files.Add(bimlFile);
                    _bundleFileEntryMapping[bundleFileEntry] = bimlFile;
                } else if (extension == ".bimlfx") {
                    var bimlFxFile = new GenericFile();
                    file = bimlFxFile;
                    bimlFxFile.FilePath = filePath;
                    bimlFxFile.Name = fileName;
                    bimlFxFile.StaticText = fileContents;
                    bimlFxFile.ParentBundleFile = this;
                    AddToCollection(FrameworkFiles, bimlFxFile, bundleFileEntry.FileEntryVisibility);
                    Files.Add(bimlFxFile);
                    _bundleFileEntryMapping[bundleFileEntry] = bimlFxFile;
                } else if (extension == ".bimlproj") {
                    var configurationFile = new ConfigurationFile();
                    file = configurationFile;
                    configurationFile.FilePath = filePath;
                    configurationFile.Text = fileContents;
                    configurationFile.IsDirty = false;
                    configurationFile.ParentBundleFile = this;
                    AddToCollection(ConfigurationFiles, configurationFile, bundleFileEntry.FileEntryVisibility);
                    Files.Add(configurationFile);
                    _bundleFileEntryMapping[bundleFileEntry] = configurationFile;
                } else if (extension == ".bimldoc") {
                    var bimlDocFile = new GenericFile();
                    file = bimlDocFile;
                    bimlDocFile.FilePath = filePath;
                    bimlDocFile.StaticText = fileContents;
                    bimlDocFile.ParentBundleFile = this;
                    // The suffix decides the category collection. Names matching none of the three
                    // suffixes go to OtherFiles.
                    if (filePath.EndsWith(".settings.bimldoc", StringComparison.OrdinalIgnoreCase)) {
                        AddToCollection(BimlDocSettingsFiles, bimlDocFile, bundleFileEntry.FileEntryVisibility);
                    } else if (filePath.EndsWith(".template.bimldoc", StringComparison.OrdinalIgnoreCase)) {
                        AddToCollection(BimlDocTemplateFiles, bimlDocFile, bundleFileEntry.FileEntryVisibility);
                    } else if (filePath.EndsWith(".snapshot.bimldoc", StringComparison.OrdinalIgnoreCase)) {
                        AddToCollection(BimlDocSnapshotFiles, bimlDocFile, bundleFileEntry.FileEntryVisibility);
                    } else {
                        AddToCollection(OtherFiles, bimlDocFile, bundleFileEntry.FileEntryVisibility);
                    }
                    Files.Add(bimlDocFile);
                    _bundleFileEntryMapping[bundleFileEntry] = bimlDocFile;
                } else if (extension == ".cs" || extension == ".vb") {
                    var codeFile = new GenericFile();
                    file = codeFile;
                    codeFile.FilePath = filePath;
                    codeFile.StaticText = fileContents;
                    codeFile.ParentBundleFile = this;
                    AddToCollection(CodeFiles, codeFile, bundleFileEntry.FileEntryVisibility);
                    Files.Add(codeFile);
                    _bundleFileEntryMapping[bundleFileEntry] = codeFile;
                } else if (extension == ".bspcap") {
                    var bspcapFile = new BimlScriptPrecompiledAssemblyPackageFile(filePath);
                    file = bspcapFile;
                    bspcapFile.StaticText = fileContents;
                    bspcapFile.ParentBundleFile = this;
                    AddToCollection(BimlScriptPrecompiledAssemblyPackageFiles, bspcapFile, bundleFileEntry.FileEntryVisibility);
                    Files.Add(bspcapFile);
                    _bundleFileEntryMapping[bundleFileEntry] = bspcapFile;
                } else {
                    var genericFile = new GenericFile();
                    file = genericFile;
                    genericFile.FilePath = filePath;
                    genericFile.StaticText = fileContents;
                    genericFile.ParentBundleFile = this;
                    AddToCollection(OtherFiles, genericFile, bundleFileEntry.FileEntryVisibility);
                    Files.Add(genericFile);
                    _bundleFileEntryMapping[bundleFileEntry] = genericFile;
                }
                // Each branch has assigned file by this point, so these settings apply to every
                // created file.
                file.IsReadOnly = true;
                // Uses the folder part of the entry name. For example, "Scripts/Load.biml" gives
                // "Scripts", and an entry at the archive root gives an empty string.
                file.LogicalDisplayFolder = Path.GetDirectoryName(bundleFileEntry.Name);

            }

            return file;
        }

        /// <summary>
        /// Accepts either a path relative to the archive or an absolute path under FilePath. For
        /// example, with FilePath "C:\b.bimlb", the input "C:\b.bimlb\img\logo.png" becomes
        /// "img\logo.png" and then the entry name "img/logo.png". The archive is reopened from
        /// FilePath on each call. The stream returned is a fresh MemoryStream that the caller owns.
        /// </summary>
        public Stream GetFileStream(string path) {
            if (!String.IsNullOrWhiteSpace(path)) {
                if (path.StartsWith(FilePath, StringComparison.OrdinalIgnoreCase)) {
                    path = path.Substring(FilePath.Length);

                    // Removes one leading separator left over after the bundle path is stripped,
                    // so the remainder matches an entry name.
                    if (path.StartsWith(@"\") || path.StartsWith("/")) {
                        path = path.Substring(1);
                    }
                }

                using (var bundleZip = ZipFile.Read(FilePath)) {
                    if (HasSecret()) {
                        bundleZip.Password = "BUNDLE_ZIP_PASSWORD";
                    }

                    if (bundleZip.ContainsEntry(path)) {
                        // Entry names use forward slashes, so backslashes in the path are
                        // converted before the comparison.
                        var zipEntry = bundleZip.Entries.FirstOrDefault(x => x.FileName == path.Replace("\\", "/"));
                        if (zipEntry != null) {
                            var zipStream = new MemoryStream();
                            zipEntry.Extract(zipStream);

                            // Rewinds the stream after extraction so the caller reads from the
                            // beginning.
                            zipStream.Seek(0, SeekOrigin.Begin);
                            return zipStream;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the entry is missing. StreamReader uses UTF-8 by default and detects a
        /// byte order mark if one is present.
        /// </summary>
        private string GetZipFileText(ZipFile zipFile, string fileName) {
            if (zipFile.ContainsEntry(fileName)) {
                var zipEntry = zipFile.Entries.FirstOrDefault(x => x.FileName == fileName.Replace("\\", "/"));
                if (zipEntry != null) {
                    using (MemoryStream zipStream = new MemoryStream()) {
                        zipEntry.Extract(zipStream);

                        zipStream.Seek(0, SeekOrigin.Begin);
                        using (StreamReader streamReader = new StreamReader(zipStream)) {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null unless the path exactly matches a file loaded from this bundle.
        /// </summary>
        public string GetBundleRelativePath(string filePath) {
            if (Files.Any(i => i.FilePath == filePath)) {
                return PathFunctions.TryMakePathRelativeTo(FilePath, filePath);
            }

            return null;
        }


        public static string FriendlyTypeName {
            get { return "Bundle File"; }
        }

        public string MetadataModelName {
            get { return BundleRoot.MetadataModelName;  }
        }

        public string MetadataInstanceName {
            get { return BundleRoot.MetadataInstanceName; }
        }

        /// <summary>
        /// Uses the first precompiled package file in Files. Its assemblies are loaded on every
        /// access, and the first loaded assembly is returned, or null if there is none.
        /// </summary>
        public Assembly BspcapAssembly {
            get {
                BspcapRoot bspcapRoot = Files.OfType<BimlScriptPrecompiledAssemblyPackageFile>().FirstOrDefault()?.BspcapRoot;
                if (bspcapRoot != null) {
                    bspcapRoot.LoadAssemblies();
                    return bspcapRoot.LoadedAssemblies?.FirstOrDefault();
                }

                return null;
            }
        }

        /// <summary>
        /// The logo name comes from the manifest and is resolved through GetFileStream, so it can
        /// be written relative to the archive.
        /// </summary>
        public Stream MainLogoStream {
            get {
                if (!String.IsNullOrWhiteSpace(BundleRoot.MainLogo)) {
                    return GetFileStream(BundleRoot.MainLogo);
                }
                return null;
            }
        }

        public IEnumerable<BundleSettingCategory> SettingCategories { get { return BundleRoot.SettingCategories; } }

        /// <summary>
        /// Joins the four version parts with dots using invariant culture, so the output does not
        /// depend on the current locale.
        /// </summary>
        public string Version {
            get {
                return String.Format(
                    CultureInfo.InvariantCulture,
                    "{0}.{1}.{2}.{3}",
                    BundleRoot.VersionMajor,
                    BundleRoot.VersionMinor,
                    BundleRoot.VersionBuild,
                    BundleRoot.VersionRevision);
            }
        }

        public VulcanCollection<BundleExtensionPointCategory> BundleExtensionPointCategories {
            get { return BundleRoot.ExtensionPointCategories; }
        }

        /// <summary>
        /// Flat list of every setting from all categories. LoadSettings fills it, and both settings
        /// serialization and deserialization work on it.
        /// </summary>
        public VulcanCollection<BundleSettingBase> Settings { get; private set; }


        /// <summary>
        /// Checks the archive password once and caches the result. A null FilePath, or any
        /// exception during the check, caches false.
        /// </summary>
        private bool HasSecret() {
            if (_cachedHasSecret != null) return _cachedHasSecret.Value;

            try {
                if (FilePath != null) {
                    _cachedHasSecret = ZipFile.CheckZipPassword(FilePath, "BUNDLE_ZIP_PASSWORD");
                    return _cachedHasSecret.Value;
                }
            }
            catch (Exception) {
                // intentionally empty
            }

            _cachedHasSecret = false;


            return false;
        }

        /// <summary>
        /// Outside debug mode, a non-empty path is opened from the file system, unless it ends with
        /// the fixed bundle file name. Debug mode, an empty path and that fixed name are all served
        /// by the provider instead.
        /// </summary>
        private Stream GetBundleStream() {
            if (!_isDebug && !String.IsNullOrEmpty(FilePath) && !FilePath.EndsWith("bimlflex.bimlb", StringComparison.OrdinalIgnoreCase)) {
                return File.OpenRead(FilePath);
            }

            return BimlFlexBundleProvider.GetStream(FilePath, _isDebug);
        }
    }
}
