/*
 * Packs precompiled template assemblies and file entries into one XML-mapped root node, and
 * unpacks them again when templates need to run. StoreAssembly reads an assembly from disk, can
 * encrypt it with AES keys derived from a small built-in table, and keeps it as Base64 text. On
 * the way back, GetTemplatingResults finds a file entry by name and optional checksum and calls
 * LoadAssemblies. That call has GetAssemblyOnDiskPath decrypt the first stored assembly into a
 * temp file once, and then loads it. The rest of the type keeps the node tree in step: parsing,
 * Biml and JSON emission, duplication, structural equality, and symbol definition for the Files
 * and Assemblies collections.
 */
namespace Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Files;
    using Ixvatro.Flow.FlowFramework.Lowering;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.TextTemplating;
    using Ixvatro.Utility.TextTemplating.Engine;
    using Ixvatro.Utility.TextTemplating.Hosts;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Utility.Xml;
    
    
    /// <summary>
    /// Root node of a package document, holding Files and Assemblies plus a four-part version
    /// number. It implements the root-item contract, so loose child items can be routed into the
    /// right collection by type.
    /// </summary>
    public class BspcapRoot : NamedBspcapItem, IRootItem, ISymbolTableProvider, IFrameworkItem, INotifyPropertyChanged, IXObjectMappingProvider, Ixvatro.Flow.FlowFramework.Validation.IValidationInfo, IDataErrorInfo {

        // VulcanPropertyDeclaration
        private bool _assembliesLoaded;

        // VulcanPropertyDeclaration
        private string _assemblyPathOnDisk;

        // VulcanPropertyDeclaration
        private VulcanCollection<BspcapFileEntry> _files = null;

        // VulcanPropertyDeclaration
        private VulcanCollection<BspcapAssembly> _assemblies = null;

        /// <summary>
        /// Static, so all instances share it. Nothing shown here adds entries; callers can fill it
        /// through GetFriendlyTypeNames, which returns this same instance.
        /// </summary>
        private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string>();

        /// <summary>
        /// The two lists must exist before InitializeAstNode runs, because that method builds the
        /// symbol table and the child collections that later members depend on.
        /// </summary>
        public BspcapRoot(IFrameworkItem parentItem) : 
                base(parentItem) {
            this.Items = new VulcanCollection<IFrameworkItem>();
            this.LoadedAssemblies = new System.Collections.Generic.List<System.Reflection.Assembly>();
	        // Default versions are set on the backing fields inside this call, not through the
	        // setters. As a result the explicit-set flags stay false, the set counters stay zero
	        // and no change events are raised.
	        this.InitializeAstNode();
        }

        public VulcanCollection<IFrameworkItem> Items {
            get;
            private set;
        }

        public IBuildSettings BuildSettings {
            get;
            set;
        }

        /// <summary>
        /// Filled by LoadAssemblies. GetTemplatingResults uses only the first entry.
        /// </summary>
        public System.Collections.Generic.IList<System.Reflection.Assembly> LoadedAssemblies {
            get;
            private set;
        }

        /// <summary>
        /// Reads the assembly's file bytes from its Location path. A key index of 0 or less stores
        /// them as they are. An index from 1 up to the table size encrypts them with the key at
        /// index minus one. For example, index 3 uses the third table entry. The result is
        /// Base64-encoded and added to Assemblies along with the index, so GetAssemblyOnDiskPath
        /// can pick the same key when decrypting.
        /// </summary>
        public void StoreAssembly(System.Reflection.Assembly assembly, int encryptionKeyIndex) {
            byte[] fileContents;
            fileContents = System.IO.File.ReadAllBytes(assembly.Location);
            if ((encryptionKeyIndex > 0)) {
                string[] encryptionKeys;
                encryptionKeys = new string[] {
                        "<encryption-key-1>",
                        "<encryption-key-2>",
                        "<encryption-key-3>",
                        "<encryption-key-4>",
                        "<encryption-key-5>",
                        "<encryption-key-6>",
                        "<encryption-key-7>"};
                // With seven keys, index 7 is accepted and index 8 throws here, because 7 < 8.
                // Data written with a key index this table does not have cannot be encrypted or
                // decrypted.
                if ((encryptionKeys.Length < encryptionKeyIndex)) {
                    throw new System.InvalidOperationException("Failed to load bspcap file because it was created for a later version of BimlStudio");
                }
                System.Security.Cryptography.Rfc2898DeriveBytes key;
                // The salt and the two GetBytes calls must match GetAssemblyOnDiskPath exactly.
                // The first 32 derived bytes become the 256-bit key, and the next 16 become the
                // IV, taken from the same derived stream in order.
                key = new System.Security.Cryptography.Rfc2898DeriveBytes(encryptionKeys[(encryptionKeyIndex - 1)], System.Text.Encoding.ASCII.GetBytes("<salt-placeholder>"));
                fileContents = Encrypt(fileContents, key.GetBytes(32), key.GetBytes(16));
            }
            string base64String;
            base64String = System.Convert.ToBase64String(fileContents);
            BspcapAssembly parentAssembly;
            parentAssembly = new BspcapAssembly(this);
            parentAssembly.Name = assembly.GetName().Name;
            parentAssembly.Value = base64String;
            parentAssembly.EncryptionKeyIndex = encryptionKeyIndex;
            this.Assemblies.Add(parentAssembly);
        }

        /// <summary>
        /// Each stored entry leads to one LoadFrom call on the path returned by
        /// GetAssemblyOnDiskPath. If that path is null because decoding or decryption failed, the
        /// exception from LoadFrom is wrapped into the generic "Failed to load" error. That throw
        /// skips the flag update below.
        /// </summary>
        public void LoadAssemblies() {
            if ((this._assembliesLoaded == false)) {
                foreach (BspcapAssembly parentAssembly in this.Assemblies) {
                    try {
                        string parentAssemblyOnDiskPath;
                        parentAssemblyOnDiskPath = this.GetAssemblyOnDiskPath();
                        this.LoadedAssemblies.Add(Assembly.LoadFrom(parentAssemblyOnDiskPath));
                    }
                    catch (System.Exception) {
                        throw new System.InvalidOperationException("Failed to load BSPCAP file");
                    }
                }
            }
            // Reached only without an exception. With an empty Assemblies collection this still
            // sets the flag, and nothing gets loaded.
            this._assembliesLoaded = true;
        }

        // AstRuntimeUnmergablePropertyGenerator
        private BspcapFileEntry GetBspcapFileEntry(BimlFile bimlFile, string bimlFileName) {
            if ((bimlFile == null)) {
                return this.Files.FirstOrDefault(i => i.Name == bimlFileName);
            }

            // Computed lazily and at most once per call, so GetChecksum is skipped when no
            // matching entry asks for validation.
            string checksum = null;
            foreach (BspcapFileEntry fileEntry in this.Files.Where(i => i.Name == bimlFileName)) {
                if (fileEntry.ValidateChecksum) {
                    if ((checksum == null)) {
                        checksum = bimlFile.GetChecksum();
                    }

                    if ((fileEntry.FileHash != checksum)) {
                        continue;
                    }
                }

                return fileEntry;
            }

            return null;
        }

        public bool HasBimlFile(BimlFile bimlFile) {
            // Reads bimlFile.Name before the lookup, so a null file raises NullReferenceException
            // here instead of taking the name-only path.
            return this.GetBspcapFileEntry(bimlFile, bimlFile.Name) != null;
        }

        public bool HasBimlFileByName(string name) {
            // Passes a null file, so this matches on the name alone and ignores any checksum
            // requirement.
            return this.GetBspcapFileEntry(null, name) != null;
        }

        // AstRuntimeUnmergablePropertyGenerator
        public TemplatingResults GetTemplatingResultsByName(LoweringTemplateHost loweringTemplateHost, 
                string name, bool isTierFiltered) {
            // Name-only lookup, the same as HasBimlFileByName. The entry may be null, and the
            // shared overload then returns null.
            var bspcapFileEntry = this.GetBspcapFileEntry(null, name);
            return this.GetTemplatingResults(loweringTemplateHost, bspcapFileEntry, isTierFiltered);
        }

        // AstRuntimeUnmergablePropertyGenerator
        public TemplatingResults GetTemplatingResults(LoweringTemplateHost loweringTemplateHost, 
                BimlFile bimlFile, bool isTierFiltered) {
            // Checksum-aware lookup. A stored entry whose hash differs from the current file's
            // content is skipped, so an edited file can give null here.
            var bspcapFileEntry = this.GetBspcapFileEntry(bimlFile, bimlFile.Name);
            return this.GetTemplatingResults(loweringTemplateHost, bspcapFileEntry, isTierFiltered);
        }

        // AstRuntimeUnmergablePropertyGenerator
        private TemplatingResults GetTemplatingResults(LoweringTemplateHost loweringTemplateHost, 
                BspcapFileEntry bspcapFileEntry, bool isTierFiltered) {
            if ((null != bspcapFileEntry)) {
                // Guarded by _assembliesLoaded, so only the first successful call pays for
                // decryption and loading. A load failure surfaces here as
                // InvalidOperationException.
                this.LoadAssemblies();
                Assembly assembly;
                assembly = this.LoadedAssemblies.FirstOrDefault();
                if ((assembly != null)) {
                    TemplatingResults result;
                    result = new TemplatingResults();
                    result.Settings = loweringTemplateHost.TemplateSettings;
                    BspcapTemplateFileEntry templateFileEntry;
                    templateFileEntry = (bspcapFileEntry as BspcapTemplateFileEntry);
                    if ((templateFileEntry != null)) {
                        result.CompiledTemplate = new CompiledTemplate(loweringTemplateHost, assembly, null, isTierFiltered ? templateFileEntry.TierFilteredClassName : templateFileEntry.ClassName);

                        // Copies the tier only when the entry carries its own settings. Otherwise
                        // the host's tier stays as it was.
                        if ((null != templateFileEntry.TemplateSettings)) {
                            result.Settings.Tier = templateFileEntry.TemplateSettings.Tier;
                        }
                    }

                    // Set on the host as a side effect, for code entries as well as template
                    // entries.
                    loweringTemplateHost.TemplateFile = bspcapFileEntry.RelativePath;
                    return result;
                }
            }

            return null;
        }

        // AstRuntimeUnmergablePropertyGenerator
        public string GetAssemblyOnDiskPath() {
            if ((string.IsNullOrEmpty(this._assemblyPathOnDisk) == false)) {
                return this._assemblyPathOnDisk;
            }

            BspcapAssembly assemblyItem;
            assemblyItem = this.Assemblies.FirstOrDefault();
            if ((assemblyItem != null)) {
                string path = System.IO.Path.GetTempPath();
                string fileName;
                // The "N" format gives 32 hex digits with no hyphens, so each call that gets this
                // far writes a new file and never overwrites an earlier one.
                fileName = System.Guid.NewGuid().ToString("N") + ".dll";
                // Set before the write, so the catch below must clear it. Otherwise a path to a
                // missing or partial file would be cached.
                this._assemblyPathOnDisk = System.IO.Path.Combine(path, fileName);
                try {
                    byte[] dataToWriteAfterDecompression;
                    dataToWriteAfterDecompression = System.Convert.FromBase64String(assemblyItem.Value);
                    if ((assemblyItem.EncryptionKeyIndex > 0)) {
                        string[] encryptionKeys;
                        encryptionKeys = new string[] {
                                "<encryption-key-1>",
                                "<encryption-key-2>",
                                "<encryption-key-3>",
                                "<encryption-key-4>",
                                "<encryption-key-5>",
                                "<encryption-key-6>",
                                "<encryption-key-7>"};
                        // Same range rule as StoreAssembly. This exception does not leave the
                        // method: the surrounding catch swallows it, and the caller only sees a
                        // null path.
                        if ((encryptionKeys.Length < assemblyItem.EncryptionKeyIndex)) {
                            throw new System.InvalidOperationException("Failed to load bspcap file because it was created for a later version of BimlStudio");
                        }
                        System.Security.Cryptography.Rfc2898DeriveBytes key;
                        key = new System.Security.Cryptography.Rfc2898DeriveBytes(encryptionKeys[(assemblyItem.EncryptionKeyIndex - 1)], System.Text.Encoding.ASCII.GetBytes("<salt-placeholder>"));
                        // Must use the same key and IV derivation as StoreAssembly. A wrong key or
                        // corrupted data usually fails on padding when the crypto stream is
                        // disposed, and that also ends in the catch.
                        dataToWriteAfterDecompression = Decrypt(dataToWriteAfterDecompression, key.GetBytes(32), key.GetBytes(16));
                    }

                    System.IO.File.WriteAllBytes(this._assemblyPathOnDisk, dataToWriteAfterDecompression);
                }
                catch (System.Exception) {
                    this._assemblyPathOnDisk = null;
                }
            }

            return this._assemblyPathOnDisk;
        }

        // AstRuntimeUnmergableMethodGenerator
        private static byte[] Encrypt(byte[] clearData, byte[] key, byte[] iv) {
            System.IO.MemoryStream memoryStream;
            memoryStream = new System.IO.MemoryStream();
            System.Security.Cryptography.Rijndael cryptoAlg;
            cryptoAlg = System.Security.Cryptography.Rijndael.Create();
            cryptoAlg.Key = key;
            cryptoAlg.IV = iv;
            cryptoAlg.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            var cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, cryptoAlg.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            // Disposing the crypto stream writes the final padded block. ToArray has to come after
            // this block, or the last 16 bytes would be missing. MemoryStream.ToArray still works
            // once the stream has been closed.
            using (cryptoStream) {
                cryptoStream.Write(clearData, 0, clearData.Length);
            }

            return memoryStream.ToArray();
        }

        // AstRuntimeUnmergableMethodGenerator
        private static string Encrypt(string clearText, string password) {
            try {
                byte[] clearBytes;
                clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
                System.Security.Cryptography.Rfc2898DeriveBytes key;
                key = new System.Security.Cryptography.Rfc2898DeriveBytes(password, System.Text.Encoding.ASCII.GetBytes("<salt-placeholder>"));
                return System.Convert.ToBase64String(Encrypt(clearBytes, key.GetBytes(32), key.GetBytes(16)));
            }
            catch (System.Exception) {
            }

            return null;
        }

        // AstRuntimeUnmergableMethodGenerator
        private static byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv) {
            System.IO.MemoryStream memoryStream;
            memoryStream = new System.IO.MemoryStream();
            System.Security.Cryptography.Rijndael cryptoAlg;
            cryptoAlg = System.Security.Cryptography.Rijndael.Create();
            cryptoAlg.Key = key;
            cryptoAlg.IV = iv;
            cryptoAlg.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            var cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, cryptoAlg.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            using (cryptoStream) {
                cryptoStream.Write(cipherData, 0, cipherData.Length);
            }

            return memoryStream.ToArray();
        }

        // UserDefinedAttributePropertyGenerator
        [AstXNameBinding("TemplateFile", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BspcapTemplateFileEntry))]
        [AstXNameBinding("CodeFile", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BspcapCodeFileEntry))]
        public VulcanCollection<BspcapFileEntry> Files {
            // Read-only: the collection instance is created once in InitializeAstNode and changed
            // only through its own methods. Items can be BspcapTemplateFileEntry or
            // BspcapCodeFileEntry, as the two bindings declare.
            get {
                return this._files;
            }
        }

        // UserDefinedAttributePropertyGenerator
        [AstXNameBinding("Assembly", PropertyRole.Definition, SchemaType.Child, true)]
        public VulcanCollection<BspcapAssembly> Assemblies {
            // Read-only. GetAssemblyOnDiskPath unpacks only the first element.
            get {
                return this._assemblies;
            }
        }

        // VulcanPropertyDeclaration
        private int _versionMajor;

        // VulcanPropertyDeclaration
        private bool _isVersionMajorExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetVersionMajor;

        // AstAttributePropertyGenerator
        [AstXNameBinding("VersionMajor", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VersionMajor {
            // The getter returns the backing field. Until a set succeeds, that is the constructor
            // default of 5.
            get {
                return this._versionMajor;
            }
            // Ignored entirely on a read-only node unless the global override is on. Each accepted
            // set bumps the counter, even when the value does not change. When event
            // infrastructure is off, the value is stored and the explicit flag is set only on a
            // real change, with no events. Otherwise a real change stores the value, sets the
            // flag, and raises the local change event and then the target notification. For
            // example, setting 5 over the default 5 bumps the counter and does nothing else.
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetVersionMajor;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _versionMajor)) {
                            this._isVersionMajorExplicitlySet = true;
                        }

                        _versionMajor = value;
                        return;
                    }

                    if ((value != _versionMajor)) {
                        int oldValue;
                        oldValue = _versionMajor;
                        _versionMajor = value;
                        this._isVersionMajorExplicitlySet = true;
                        VulcanOnPropertyChanged("VersionMajor", oldValue, _versionMajor);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionMajor"));
                        }
                    }
                }
            }
        }

        // VulcanPropertyDeclaration
        private int _versionMinor;

        // VulcanPropertyDeclaration
        private bool _isVersionMinorExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetVersionMinor;

        // AstAttributePropertyGenerator
        [AstXNameBinding("VersionMinor", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VersionMinor {
            get {
                return this._versionMinor;
            }
            set {
                // Same rules as the VersionMajor setter, with a default of 0.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetVersionMinor;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _versionMinor)) {
                            this._isVersionMinorExplicitlySet = true;
                        }

                        _versionMinor = value;
                        return;
                    }

                    if ((value != _versionMinor)) {
                        int oldValue;
                        oldValue = _versionMinor;
                        _versionMinor = value;
                        this._isVersionMinorExplicitlySet = true;
                        VulcanOnPropertyChanged("VersionMinor", oldValue, _versionMinor);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionMinor"));
                        }
                    }
                }
            }
        }

        // VulcanPropertyDeclaration
        private int _versionBuild;

        // VulcanPropertyDeclaration
        private bool _isVersionBuildExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetVersionBuild;

        // AstAttributePropertyGenerator
        [AstXNameBinding("VersionBuild", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VersionBuild {
            get {
                return this._versionBuild;
            }
            set {
                // Same rules as the VersionMajor setter, with a default of 0.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetVersionBuild;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _versionBuild)) {
                            this._isVersionBuildExplicitlySet = true;
                        }

                        _versionBuild = value;
                        return;
                    }

                    if ((value != _versionBuild)) {
                        int oldValue;
                        oldValue = _versionBuild;
                        _versionBuild = value;
                        this._isVersionBuildExplicitlySet = true;
                        VulcanOnPropertyChanged("VersionBuild", oldValue, _versionBuild);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionBuild"));
                        }
                    }
                }
            }
        }

        // VulcanPropertyDeclaration
        private int _versionRevision;

        // VulcanPropertyDeclaration
        private bool _isVersionRevisionExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetVersionRevision;

        // AstAttributePropertyGenerator
        [AstXNameBinding("VersionRevision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VersionRevision {
            get {
                return this._versionRevision;
            }
            set {
                // Same rules as the VersionMajor setter, with a default of 0.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetVersionRevision;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _versionRevision)) {
                            this._isVersionRevisionExplicitlySet = true;
                        }

                        _versionRevision = value;
                        return;
                    }

                    if ((value != _versionRevision)) {
                        int oldValue;
                        oldValue = _versionRevision;
                        _versionRevision = value;
                        this._isVersionRevisionExplicitlySet = true;
                        VulcanOnPropertyChanged("VersionRevision", oldValue, _versionRevision);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionRevision"));
                        }
                    }
                }
            }
        }

        // UserDefinedConvenienceMethodGenerator
        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            // Names are compared exactly and case-sensitively. The version values come back boxed
            // as int. Any other name falls through to the base class.
            if ((propertyName == "Files")) {
                return this.Files;
            }

            if ((propertyName == "Assemblies")) {
                return this.Assemblies;
            }

            if ((propertyName == "VersionMajor")) {
                return this.VersionMajor;
            }

            if ((propertyName == "VersionMinor")) {
                return this.VersionMinor;
            }

            if ((propertyName == "VersionBuild")) {
                return this.VersionBuild;
            }

            if ((propertyName == "VersionRevision")) {
                return this.VersionRevision;
            }

            return base.GetPropertyValue(propertyName);
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, 
                System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Routes the change to the matching handler first, so symbols are updated before the
            // base class processes the same event. Other property names go only to the base.
            if ((propertyName == "Files")) {
                this._files_CollectionChanged(sender, e);
            }

            if ((propertyName == "Assemblies")) {
                this._assemblies_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        // VulcanNamedCollectionChangedHandlerGenerator
        private void _files_CollectionChanged(object sender, 
                System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Remove and Replace undefine each old item's symbol. Add and Replace set each new
            // item's mapping property to "Files" and define its symbol. Replace does both, so a
            // swapped item is undefined before its replacement is defined. Move and Reset change
            // no symbols but are still passed on as notifications. Items that are not
            // IReferenceableItem would throw InvalidCastException.
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) 
                        || (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)) {
                foreach (object removedItem in e.OldItems) {
                    ((IReferenceableItem)removedItem).Undefine();
                }
            }

            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) 
                        || (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)) {
                foreach (IReferenceableItem addedItem in e.NewItems) {
                    addedItem.XmlMapping.PropertyName = "Files";
                    addedItem.DefineSymbol();
                }
            }

            VulcanOnCollectionPropertyChanged("Files", e);
            if ((PropertyChangeNotificationTarget != null)) {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Files", e);
            }
        }

        // VulcanNamedCollectionChangedHandlerGenerator
        private void _assemblies_CollectionChanged(object sender, 
                System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Same symbol handling as the Files handler, for Assemblies and with the property name
            // "Assemblies".
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) 
                        || (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)) {
                foreach (object removedItem in e.OldItems) {
                    ((IReferenceableItem)removedItem).Undefine();
                }
            }

            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) 
                        || (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)) {
                foreach (IReferenceableItem addedItem in e.NewItems) {
                    addedItem.XmlMapping.PropertyName = "Assemblies";
                    addedItem.DefineSymbol();
                }
            }

            VulcanOnCollectionPropertyChanged("Assemblies", e);
            if ((PropertyChangeNotificationTarget != null)) {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Assemblies", e);
            }
        }

        // AstPassthroughMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
            // These four overrides always throw NotImplementedException, so copying, merging and
            // incremental XML emission are not available for this node.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        // AstPassthroughMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, 
                bool mergeBoundXObjects) {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        // AstPassthroughMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action) {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        // AstPassthroughMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index) {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        // VulcanAstNodeInitializeMethodGenerator
        private void InitializeAstNode() {
            // The symbol table must be created here, because the collection-change handlers call
            // DefineSymbol on added items. Each collection is tied to this node and to its
            // property name so its change events reach NotifyCollectionPropertyChanged under the
            // right name.
            this.SymbolTable = new SymbolTable(this);
            this._files = new VulcanCollection<BspcapFileEntry>();
            this._files.ParentItem = this;
            this._files.PropertyName = "Files";
            this._assemblies = new VulcanCollection<BspcapAssembly>();
            this._assemblies.ParentItem = this;
            this._assemblies.PropertyName = "Assemblies";
            // These literals must match the *DefaultValue properties and the default checks in
            // GetJson and GetBimlAttributeFragment, or default values would be written out or left
            // out wrongly.
            this._versionMajor = 5;
            this._versionMinor = 0;
            this._versionBuild = 0;
            this._versionRevision = 0;
        }

        // AstNodeSuccessorsMethod
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes() {
            // Base nodes come first, then every file entry, then every assembly, each in
            // collection order. The null checks cover a call that happens before InitializeAstNode
            // has run.
            VulcanCollection<IFrameworkItem> retVal;
            retVal = new VulcanCollection<IFrameworkItem>();
            retVal.AddRange(base.DefinedAstNodes());
            VulcanCollection<BspcapFileEntry> collFiles;
            collFiles = this._files;
            if ((null != collFiles)) {
                foreach (BspcapFileEntry itemFiles in collFiles) {
                    retVal.Add(itemFiles);
                }
            }

            VulcanCollection<BspcapAssembly> collAssemblies;
            collAssemblies = this._assemblies;
            if ((null != collAssemblies)) {
                foreach (BspcapAssembly itemAssemblies in collAssemblies) {
                    retVal.Add(itemAssemblies);
                }
            }

            return retVal;
        }

        // AstNodeSchemaLocalNameMethod
        public override string GetSchemaLocalName() {
            // A node without a parent, or without a mapped property name, is treated as the
            // document root and uses the root element name.
            if ((this.ParentItem == null || this.XmlMapping.PropertyName == null)) {
                return "Bspcap";
            }

            return base.GetSchemaLocalName();
        }

        // AstNodeBindingScopeBoundariesMethod
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
            List<IScopeBoundary> retVal = new List<IScopeBoundary>();
            retVal.Add(this.ScopeBoundary);
            return retVal;
        }

        // AstNodeDuplicateMethod
        public override IFrameworkItem Duplicate() {
            // All Duplicate overloads end up in the two-argument version, with a fresh mapping and
            // this node's own parent unless one is given.
            return this.Duplicate(this.ParentItem);
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        // AstNodeDuplicateMethod
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem) {
            return this.Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, 
                System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // Expected to fill duplicateMapping with a new item for this node and for each defined
            // child. The next two lines index the mapping directly and would throw
            // KeyNotFoundException if an entry were missing.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, 
                System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The base copy runs before the type check below. A target of the wrong type therefore
            // has its base state changed before ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            if ((targetItem == null || (typeof(BspcapRoot).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }

            BspcapRoot castTargetItem;
            castTargetItem = ((BspcapRoot)(targetItem));
            // Each duplicate child is added to the target before it is filled from its original.
            // The child order is kept because the loop follows the source collection.
            foreach (BspcapFileEntry origFiles in this.Files) {
                IFrameworkItem dupFiles;
                dupFiles = duplicateMapping[origFiles];
                castTargetItem.Files.Add(((BspcapFileEntry)(dupFiles)));
                origFiles.DuplicateInto(dupFiles, duplicateMapping);
            }

            foreach (BspcapAssembly origAssemblies in this.Assemblies) {
                IFrameworkItem dupAssemblies;
                dupAssemblies = duplicateMapping[origAssemblies];
                castTargetItem.Assemblies.Add(((BspcapAssembly)(dupAssemblies)));
                origAssemblies.DuplicateInto(dupAssemblies, duplicateMapping);
            }

            // Copied through the public setters. The target's read-only gate, explicit-set flags
            // and change events apply, so a read-only target silently keeps its own versions.
            castTargetItem.VersionMajor = this.VersionMajor;
            castTargetItem.VersionMinor = this.VersionMinor;
            castTargetItem.VersionBuild = this.VersionBuild;
            castTargetItem.VersionRevision = this.VersionRevision;
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // Returns an empty node under the given parent, with only the XML mapping names
            // copied. DuplicateInto fills in the rest.
            return new BspcapRoot(parentItem) {
                    XmlMapping = {
                            PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName}};
        }

        // UserDefinedAttributePropertyGenerator
        // VulcanAstNodeToJsonMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, 
                System.Collections.Generic.Dictionary<string, string> overrideProperties, 
                ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, 
                bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, 
                bool includeNullValues, bool includeEmptyCollections) {
            // Properties are appended after the base output. The ref comma flag carries across
            // every block, so only the first property written has no leading comma.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, 
                        includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, 
                        includeNullValues, includeEmptyCollections);
            // A collection is left out when it is empty, unless includeEmptyCollections is set.
            if ((includeEmptyCollections || this.Files.Count > 0)) {
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "files" : "Files");
                builder.AppendLine();
                includeLeadingComma = true;
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, 
                            includeObjectType, includeDefaultValues, includeNullValues, 
                            includeEmptyCollections, this.Files);
                builder.AppendLine("]");
            }

            if ((includeEmptyCollections || this.Assemblies.Count > 0)) {
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "assemblies" : "Assemblies");
                builder.AppendLine();
                includeLeadingComma = true;
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, 
                            includeObjectType, includeDefaultValues, includeNullValues, 
                            includeEmptyCollections, this.Assemblies);
                builder.AppendLine("]");
            }

            if ((this.VersionMajor != 5 || includeDefaultValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionMajor" : "VersionMajor", 
                            this.VersionMajor.ToString(System.Globalization.CultureInfo.InvariantCulture));
                includeLeadingComma = true;
            }

            if ((this.VersionMinor != 0 || includeDefaultValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionMinor" : "VersionMinor", 
                            this.VersionMinor.ToString(System.Globalization.CultureInfo.InvariantCulture));
                includeLeadingComma = true;
            }

            if ((this.VersionBuild != 0 || includeDefaultValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionBuild" : "VersionBuild", 
                            this.VersionBuild.ToString(System.Globalization.CultureInfo.InvariantCulture));
                includeLeadingComma = true;
            }

            if ((this.VersionRevision != 0 || includeDefaultValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionRevision" : "VersionRevision", 
                            this.VersionRevision.ToString(System.Globalization.CultureInfo.InvariantCulture));
                includeLeadingComma = true;
            }
        }

        // AstNodeXmlParsePathMethod
        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Accepts "Biml" alone, which returns this type, or paths under "Biml/". Anything else
            // returns null. One segment maps to a property. Deeper paths under Files or Assemblies
            // map to the element type, or go on to that type's own resolver. For example,
            // "Biml/Files/TemplateFile/X" strips the prefix, picks Files, then TemplateFile, and
            // passes "X" to BspcapTemplateFileEntry. Comparisons are ordinal.
            int separatorIndex;
            if ((input.StartsWith("Biml/", StringComparison.Ordinal) == false)) {
                if ((input == "Biml")) {
                    return typeof(BspcapRoot);
                }

                return null;
            }
            else {
                // Removes the five characters of "Biml/", so the rest of the method works on paths
                // relative to the root.
                input = input.Substring(5);
            }

            separatorIndex = input.IndexOf("/", StringComparison.Ordinal);
            if ((separatorIndex < 0)) {
                if ((input == "Files")) {
                    return typeof(BspcapRoot).GetProperty("Files");
                }

                if ((input == "Assemblies")) {
                    return typeof(BspcapRoot).GetProperty("Assemblies");
                }

                if ((input == "VersionMajor")) {
                    return typeof(BspcapRoot).GetProperty("VersionMajor");
                }

                if ((input == "VersionMinor")) {
                    return typeof(BspcapRoot).GetProperty("VersionMinor");
                }

                if ((input == "VersionBuild")) {
                    return typeof(BspcapRoot).GetProperty("VersionBuild");
                }

                if ((input == "VersionRevision")) {
                    return typeof(BspcapRoot).GetProperty("VersionRevision");
                }
            }
            else {
                string propertyName;
                propertyName = input.Substring(0, separatorIndex);
                string remainingPath;
                remainingPath = input.Substring(separatorIndex + 1);
                if ((propertyName == "Files")) {
                    int nextSeparatorIndex;
                    nextSeparatorIndex = remainingPath.IndexOf("/", StringComparison.Ordinal);
                    if ((nextSeparatorIndex < 0)) {
                        if ((remainingPath == "TemplateFile")) {
                            return typeof(BspcapTemplateFileEntry);
                        }

                        if ((remainingPath == "CodeFile")) {
                            return typeof(BspcapCodeFileEntry);
                        }
                    }
                    else {
                        propertyName = remainingPath.Substring(0, nextSeparatorIndex);
                        remainingPath = remainingPath.Substring(nextSeparatorIndex + 1);
                        if ((propertyName == "TemplateFile")) {
                            return BspcapTemplateFileEntry.GetReflectionInfoFromXmlParsePath(
                                        remainingPath);
                        }

                        if ((propertyName == "CodeFile")) {
                            return BspcapCodeFileEntry.GetReflectionInfoFromXmlParsePath(
                                        remainingPath);
                        }
                    }
                }

                if ((propertyName == "Assemblies")) {
                    int nextSeparatorIndex;
                    nextSeparatorIndex = remainingPath.IndexOf("/", StringComparison.Ordinal);
                    if ((nextSeparatorIndex < 0)) {
                        if ((remainingPath == "Assembly")) {
                            return typeof(BspcapAssembly);
                        }
                    }
                    else {
                        propertyName = remainingPath.Substring(0, nextSeparatorIndex);
                        remainingPath = remainingPath.Substring(nextSeparatorIndex + 1);
                        if ((propertyName == "Assembly")) {
                            return BspcapAssembly.GetReflectionInfoFromXmlParsePath(
                                        remainingPath);
                        }
                    }
                }
            }

            // Unmatched paths go to the base resolver with the "Biml/" prefix already removed.
            return NamedBspcapItem.GetReflectionInfoFromXmlParsePath(input);
        }

        // AstNodePeeksMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties() {
            // Always returns an empty list: no parent property can hold this node.
            List<PropertyInfo> retVal = new System.Collections.Generic.List<System.Reflection.PropertyInfo>();
            return retVal;
        }

        // VulcanAstNodeStructureEqualsGenerator
        public override bool StructureEquals(object value) {
            // Returns false for null or for any object that is not a BspcapRoot, before comparing
            // anything else.
            BspcapRoot t;
            t = (value as BspcapRoot);
            return t != null && this.StructureEquals(t);
        }

        // VulcanAstNodeStructureEqualsGenerator
        private bool StructureEquals(BspcapRoot value) {
            // Compares base state first, then Files and Assemblies element by element in order,
            // then all four version parts. Any difference returns false right away. Two
            // collections with the same items in a different order are not equal.
            if (base.StructureEquals(value) == false) {
                return false;
            }

            if ((this.Files.Count != value.Files.Count)) {
                return false;
            }

            for (int collectionCounter = 0; (collectionCounter < this.Files.Count); 
                        collectionCounter++) {
                // Items that are the same reference count as equal without a deep comparison. A
                // null item on this side fails unless the other side holds the same null.
                if ((Object.ReferenceEquals(this.Files[collectionCounter], value.Files[collectionCounter]) 
                            == false)) {
                    if (((this.Files[collectionCounter] == null) 
                                || (this.Files[collectionCounter].StructureEquals(value.Files[collectionCounter]) == false))) {
                        return false;
                    }
                }
            }

            if ((this.Assemblies.Count != value.Assemblies.Count)) {
                return false;
            }

            for (int collectionCounter1 = 0; (collectionCounter1 < this.Assemblies.Count); 
                        collectionCounter1++) {
                if ((Object.ReferenceEquals(this.Assemblies[collectionCounter1], 
                            value.Assemblies[collectionCounter1]) == false)) {
                    if (((this.Assemblies[collectionCounter1] == null) 
                                || (this.Assemblies[collectionCounter1].StructureEquals(value.Assemblies[collectionCounter1]) 
                                == false))) {
                        return false;
                    }
                }
            }

            if ((this.VersionMajor != value.VersionMajor)) {
                return false;
            }

            if ((this.VersionMinor != value.VersionMinor)) {
                return false;
            }

            if ((this.VersionBuild != value.VersionBuild)) {
                return false;
            }

            if ((this.VersionRevision != value.VersionRevision)) {
                return false;
            }

            return true;
        }

        // AstNodeFriendlyTypeNameMethod
        public static new string FriendlyTypeNameStatic {
            get {
                // Returns the same fixed name as FriendlyTypeName below.
                return "BspcapRoot";
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            // Explicit interface member that just forwards to the base implementation.
            base.ForceNotifyPropertyChanged(propertyName);
        }

        // AstNodeFriendlyTypeNameMethod
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return FriendlyTypeNameStatic;
            }
        }

        // VulcanGetAllItemsReferencedByDefinedSuccessorsMethodGenerator
        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors() {
            // Gathers references from the base and from every file entry and assembly, in that
            // order.
            System.Collections.Generic.List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> retVal = new System.Collections.Generic.List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>>();
            retVal.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (BspcapFileEntry itemFiles in this.Files) {
                retVal.AddRange(itemFiles.GetAllItemsReferencedByDefinedSuccessors());
            }

            foreach (BspcapAssembly itemAssemblies in this.Assemblies) {
                retVal.AddRange(itemAssemblies.GetAllItemsReferencedByDefinedSuccessors());
            }

            return retVal;
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public System.Type TierFilteredRootItemType {
            get {
                // Always null: no tier-filtered root type is declared here.
                return null;
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void AddRootNode(IFrameworkItem frameworkItem) {
            // Assemblies are checked before files. An item of any other type is ignored without an
            // error.
            BspcapAssembly itemAssemblies;
            itemAssemblies = (frameworkItem as BspcapAssembly);
            BspcapFileEntry itemFiles;
            itemFiles = (frameworkItem as BspcapFileEntry);
            if ((itemAssemblies != null)) {
                Assemblies.Add(itemAssemblies);
            }
            else {
                if ((itemFiles != null)) {
                    Files.Add(itemFiles);
                }
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RemoveRootNode(IFrameworkItem frameworkItem) {
            // Returns the collection's Remove result, or false for any type other than an assembly
            // or a file entry.
            BspcapAssembly itemAssemblies;
            itemAssemblies = (frameworkItem as BspcapAssembly);
            if ((itemAssemblies != null)) {
                return Assemblies.Remove(itemAssemblies);
            }

            BspcapFileEntry itemFiles;
            itemFiles = (frameworkItem as BspcapFileEntry);
            if ((itemFiles != null)) {
                return Files.Remove(itemFiles);
            }

            return false;
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollection(object collection) {
            // Compares references, so only this node's own collection instances count. An equal
            // but different collection does not.
            return collection == (object)this.Files || collection == (object)this.Assemblies;
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static bool IsRootCollectionObjectType(System.Type type) {
            // Subtypes count as matches, so BspcapTemplateFileEntry and BspcapCodeFileEntry return
            // true through BspcapFileEntry.
            var rootItemTypes = new List<System.Type>();
            rootItemTypes.Add(typeof(BspcapFileEntry));
            rootItemTypes.Add(typeof(BspcapAssembly));
            return rootItemTypes.Any(typeOfRootItem => type == typeOfRootItem || typeOfRootItem.IsAssignableFrom(type));
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollectionObject(IFrameworkItem frameworkItem) {
            // True only for items that GetRootCollectionName can place, meaning assemblies and
            // file entries.
            return this.GetRootCollectionName(frameworkItem) != null;
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(IFrameworkItem frameworkItem) {
            // Uses "is", so subclasses of BspcapFileEntry map to "Files" as well.
            if ((frameworkItem is BspcapAssembly)) {
                return "Assemblies";
            }

            if ((frameworkItem is BspcapFileEntry)) {
                return "Files";
            }

            return null;
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(System.Type type) {
            // Unlike the item overload, this needs an exact type match.
            // typeof(BspcapTemplateFileEntry) returns null here.
            if ((type == typeof(BspcapAssembly))) {
                return "Assemblies";
            }

            if ((type == typeof(BspcapFileEntry))) {
                return "Files";
            }

            return null;
        }

        // ExtendedXmlParsingGenerator
        public System.Type GetRootItemType(string collectionName, string elementName) {
            // Maps a wrapper name and an element name to the type ParseChild would create. Any
            // other pair returns null.
            if ((collectionName == "Assemblies")) {
                if ((elementName == "Assembly")) {
                    return typeof(BspcapAssembly);
                }
            }
            else {
                if ((collectionName == "Files")) {
                    if ((elementName == "TemplateFile")) {
                        return typeof(BspcapTemplateFileEntry);
                    }

                    if ((elementName == "CodeFile")) {
                        return typeof(BspcapCodeFileEntry);
                    }
                }
            }

            return null;
        }

        // AstNodeRootItemMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string RootItemXsdName {
            get {
                return "Bspcap";
            }
        }

        // AstNodeFriendlyTypeNameMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName) {
            string cval;
            // Falls back to the input name when there is no mapping. A null name would throw in
            // TryGetValue.
            if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out cval)) {
                return cval;
            }

            return friendlyTypeName;
        }

        // AstNodeFriendlyTypeNameMethod
        public static System.Collections.Generic.Dictionary<string, string> GetFriendlyTypeNames() {
            return _friendlyTypeNameMapping;
        }

        // ExtendedParseMethodGenerator
        public SymbolTable SymbolTable {
            get;
            private set;
        }

        // ExtendedXmlParsingGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context) {
            // Does nothing unless the context belongs to this node, so a context meant for another
            // item cannot fill this one.
            if ((context.FrameworkItem != this)) {
                return;
            }

            this.Parse(context.XElement, context);
        }

        // ExtendedAttributeParsingGenerator
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, 
                ParserContext context) {
            // Each version attribute is parsed as an int and set through its setter. Text that
            // does not parse, such as "abc", leaves the value unchanged. In every case the
            // attribute is still annotated with this node and its property name, so it stays
            // linked to the model either way. Attributes not listed here go to the base class.
            if ((attribute.Name == "VersionBuild")) {
                System.Int32 parsedAttributeValue;
                if (int.TryParse(attribute.Value, out parsedAttributeValue)) {
                    this.VersionBuild = parsedAttributeValue;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("VersionBuild");
                return;
            }

            if ((attribute.Name == "VersionMajor")) {
                System.Int32 parsedAttributeValue1;
                if (int.TryParse(attribute.Value, out parsedAttributeValue1)) {
                    this.VersionMajor = parsedAttributeValue1;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("VersionMajor");
                return;
            }

            if ((attribute.Name == "VersionMinor")) {
                System.Int32 parsedAttributeValue2;
                if (int.TryParse(attribute.Value, out parsedAttributeValue2)) {
                    this.VersionMinor = parsedAttributeValue2;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("VersionMinor");
                return;
            }

            if ((attribute.Name == "VersionRevision")) {
                System.Int32 parsedAttributeValue3;
                if (int.TryParse(attribute.Value, out parsedAttributeValue3)) {
                    this.VersionRevision = parsedAttributeValue3;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("VersionRevision");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        // UserDefinedParseMethodGenerator
        protected override void ParseChild(System.Xml.Linq.XElement child, ParserContext context) {
            // Children of the Assemblies wrapper are read only when they are Assembly elements in
            // the default namespace. Any other element is skipped and does not use up an index.
            if ((child.Name == System.Xml.Linq.XName.Get("Assemblies", 
                        context.LanguageSettings.DefaultXmlNamespace))) {
                int collectionIndex;
                collectionIndex = 0;
                foreach (System.Xml.Linq.XElement collectionElement in child.Elements()) {
                    if ((collectionElement.Name == System.Xml.Linq.XName.Get("Assembly", 
                                context.LanguageSettings.DefaultXmlNamespace))) {
                        BspcapAssembly childItem;
                        childItem = new BspcapAssembly(this);
                        childItem.BimlFile = context.BimlFile;
                        childItem.XmlMapping.Index = collectionIndex++;
                        childItem.XmlMapping.PropertyName = "Assemblies";
                        childItem.XmlMapping.FlowFile = context.BimlFile;
                        childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext childContext;
                        childContext = context.CreateSubContext(collectionElement, childItem);
                        // The child is parsed before it is added, so the collection-change handler
                        // defines the symbol of an item whose content is already filled in.
                        childItem.ParseInto(childContext);
                        this.Assemblies.Add(childItem);
                    }
                }
            }
            else {
                if ((child.Name == System.Xml.Linq.XName.Get("Files", 
                            context.LanguageSettings.DefaultXmlNamespace))) {
                    // One index counter is shared by TemplateFile and CodeFile entries, so they
                    // are numbered by their combined position. For example, TemplateFile,
                    // CodeFile, TemplateFile get 0, 1 and 2.
                    int collectionIndex1;
                    collectionIndex1 = 0;
                    foreach (System.Xml.Linq.XElement collectionElement1 in child.Elements()) {
                        if ((collectionElement1.Name == System.Xml.Linq.XName.Get("TemplateFile", 
                                    context.LanguageSettings.DefaultXmlNamespace))) {
                            BspcapTemplateFileEntry childItem1;
                            childItem1 = new BspcapTemplateFileEntry(this);
                            childItem1.BimlFile = context.BimlFile;
                            childItem1.XmlMapping.Index = collectionIndex1++;
                            childItem1.XmlMapping.PropertyName = "Files";
                            childItem1.XmlMapping.FlowFile = context.BimlFile;
                            childItem1.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                            ParserContext childContext1;
                            childContext1 = context.CreateSubContext(collectionElement1, 
                                        childItem1);
                            childItem1.ParseInto(childContext1);
                            this.Files.Add(childItem1);
                        }
                        else {
                            if ((collectionElement1.Name == System.Xml.Linq.XName.Get("CodeFile", 
                                        context.LanguageSettings.DefaultXmlNamespace))) {
                                BspcapCodeFileEntry childItem2;
                                childItem2 = new BspcapCodeFileEntry(this);
                                childItem2.BimlFile = context.BimlFile;
                                childItem2.XmlMapping.Index = collectionIndex1++;
                                childItem2.XmlMapping.PropertyName = "Files";
                                childItem2.XmlMapping.FlowFile = context.BimlFile;
                                childItem2.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                                ParserContext childContext2;
                                childContext2 = context.CreateSubContext(collectionElement1, 
                                            childItem2);
                                childItem2.ParseInto(childContext2);
                                this.Files.Add(childItem2);
                            }
                        }
                    }
                }
                else {
                    // Anything other than the two wrapper elements goes to the base parser.
                    base.ParseChild(child, context);
                }
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static int VersionMajorDefaultValue {
            get {
                return 5;
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static int VersionMinorDefaultValue {
            get {
                return 0;
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static int VersionBuildDefaultValue {
            get {
                return 0;
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static int VersionRevisionDefaultValue {
            get {
                return 0;
            }
        }

        // VulcanAdvancedMethodGenerator
        public static new object GetDefaultValue(string propertyName) {
            // Returns the boxed default for a version part. Other names go to the base class.
            if ((propertyName == "VersionMajor")) {
                return BspcapRoot.VersionMajorDefaultValue;
            }

            if ((propertyName == "VersionMinor")) {
                return BspcapRoot.VersionMinorDefaultValue;
            }

            if ((propertyName == "VersionBuild")) {
                return BspcapRoot.VersionBuildDefaultValue;
            }

            if ((propertyName == "VersionRevision")) {
                return BspcapRoot.VersionRevisionDefaultValue;
            }

            return NamedBspcapItem.GetDefaultValue(propertyName);
        }

        // VulcanAdvancedMethodGenerator
        public static new T GetDefaultValue<T>(string propertyName) {
            // Unboxes the result of the non-generic overload. Asking for a version with any T
            // other than int throws InvalidCastException.
            return (T)BspcapRoot.GetDefaultValue(propertyName);
        }

        // AstNodeGetBimlFragmentMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, 
                bool includeDefaultNamespace) {
            // Writes the opening tag and its attributes, and adds the default namespace only when
            // asked. A node with no child nodes is closed as a self-closing element. Otherwise the
            // children are written one indent deeper, followed by the closing tag.
            string childName;
            childName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", childName);
            this.GetBimlAttributeFragment(builder);
            if ((includeDefaultNamespace != false)) {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Bspcap.xsd\"");
            }

            if ((this.HasAnyBimlChildNodes() == false)) {
                builder.AppendLine(" />");
                return;
            }
            else {
                builder.AppendLine(">");
            }

            this.GetBimlChildFragment(builder, (indentCount + 1));
            builder.AppendLine(indentCount, "</{0}>", childName);
        }

        // AstNodeGetBimlAttributesFragmentMethod
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) {
            // A version part is written only when it differs from its default. There is no option
            // to include defaults, unlike in GetJson. For example, major 6 adds VersionMajor="6"
            // and nothing else.
            base.GetBimlAttributeFragment(builder);
            if ((this.VersionMajor != 5)) {
                builder.Append(" VersionMajor=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.VersionMajor.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }

            if ((this.VersionMinor != 0)) {
                builder.Append(" VersionMinor=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.VersionMinor.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }

            if ((this.VersionBuild != 0)) {
                builder.Append(" VersionBuild=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.VersionBuild.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }

            if ((this.VersionRevision != 0)) {
                builder.Append(" VersionRevision=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.VersionRevision.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
        }

        // AstNodeGetBimlChildFragmentMethod
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) {
            bool hasElementChildren;
            // Files are written before Assemblies, and each gets a wrapper element only when it is
            // not empty. The return value is true when the base or either collection wrote
            // something.
            hasElementChildren = base.GetBimlChildFragment(builder, indentCount);
            if ((this.Files.Count > 0)) {
                hasElementChildren = true;
                builder.AppendLine(indentCount, "<Files>");
                foreach (BspcapFileEntry itemFiles in this.Files) {
                    itemFiles.GetBimlFragment(builder, indentCount + 1, false);
                }

                builder.AppendLine(indentCount, "</Files>");
            }

            if ((this.Assemblies.Count > 0)) {
                hasElementChildren = true;
                builder.AppendLine(indentCount, "<Assemblies>");
                foreach (BspcapAssembly itemAssemblies in this.Assemblies) {
                    itemAssemblies.GetBimlFragment(builder, indentCount + 1, false);
                }

                builder.AppendLine(indentCount, "</Assemblies>");
            }

            return hasElementChildren;
        }

        // AstNodeHasAnyBimlChildNodesMethod
        protected override bool HasAnyBimlChildNodes() {
            // Must agree with GetBimlChildFragment. If it returned false while children existed,
            // GetBimlFragment would close the element early and leave those children out.
            return (this.Files.Count > 0) || (this.Assemblies.Count > 0) || base.HasAnyBimlChildNodes();
        }
    }
}
