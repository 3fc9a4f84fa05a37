/*
 * Holds the data common to every packaged file entry: RelativePath, FileHash and the
 * ValidateChecksum switch, which starts as true. The class is abstract, so only derived entries
 * are created. ParseAttribute reads the three values from XML attributes, GetBimlAttributeFragment
 * writes them back, GetJson serializes them, DuplicateInto copies them and StructureEquals
 * compares them. Each setter follows one pattern: read-only gating, a per-property set counter, an
 * explicitly-set flag and change notifications raised only on a real change. The defaults appear
 * in several places that must agree: InitializeAstNode, the DefaultValue properties and the
 * omission tests in GetJson and GetBimlAttributeFragment.
 */
namespace Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Online;
    using Ixvatro.Utility.Xml;


    /// <summary>
    /// A file compiled into the package. BspcapRoot finds an entry by Name and, while
    /// ValidateChecksum is on, accepts it for a file only when FileHash equals the file's current
    /// checksum.
    /// </summary>
    public abstract class BspcapFileEntry : NamedBspcapItem, IReferenceableItem, IFrameworkItem {

        // VulcanPropertyDeclaration
        private string _relativePath;

        // VulcanPropertyDeclaration
        private bool _isRelativePathExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetRelativePath;

        // VulcanPropertyDeclaration
        private string _fileHash;

        // VulcanPropertyDeclaration
        private bool _isFileHashExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetFileHash;

        // VulcanPropertyDeclaration
        private bool _validateChecksum;

        // VulcanPropertyDeclaration
        private bool _isValidateChecksumExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetValidateChecksum;

        /// <summary>
        /// Runs InitializeAstNode after the base constructor, so ValidateChecksum is already true
        /// before any attribute is parsed.
        /// </summary>
        protected BspcapFileEntry(IFrameworkItem parentItem) : 
                base(parentItem) {
            this.InitializeAstNode();
        }

        // AstAttributePropertyGenerator
        [AstXNameBinding("RelativePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string RelativePath {
            get {
                return this._relativePath;
            }
            set {
                // A write to a read-only node is dropped unless OverrideReadOnlyFrameworkItems is
                // set, and a dropped write is not counted.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    // Counts every accepted write, including one that repeats the current path.
                    ++this._countSetRelativePath;
                    // With change events disabled, the path is stored without notifications. The
                    // explicitly-set flag is still raised only for a differing value.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _relativePath)) {
                            this._isRelativePathExplicitlySet = true;
                        }

                        _relativePath = value;
                        return;
                    }

                    // String equality is by content, so reassigning the same path raises nothing.
                    if ((value != _relativePath)) {
                        string oldValue;
                        oldValue = _relativePath;
                        _relativePath = value;
                        this._isRelativePathExplicitlySet = true;
                        VulcanOnPropertyChanged("RelativePath", oldValue, _relativePath);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("RelativePath"));
                        }
                    }
                }
            }
        }

        // AstAttributePropertyGenerator
        [AstXNameBinding("FileHash", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileHash {
            get {
                return this._fileHash;
            }
            set {
                // FileHash uses the same gating, counting and notification steps as RelativePath.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetFileHash;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _fileHash)) {
                            this._isFileHashExplicitlySet = true;
                        }

                        _fileHash = value;
                        return;
                    }

                    if ((value != _fileHash)) {
                        string oldValue;
                        oldValue = _fileHash;
                        _fileHash = value;
                        this._isFileHashExplicitlySet = true;
                        VulcanOnPropertyChanged("FileHash", oldValue, _fileHash);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("FileHash"));
                        }
                    }
                }
            }
        }

        // AstAttributePropertyGenerator
        [AstXNameBinding("ValidateChecksum", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ValidateChecksum {
            get {
                return this._validateChecksum;
            }
            set {
                // Same pattern for the flag. Because the field starts true without going through
                // the setter, writing true to a fresh entry changes nothing; only a write of
                // false, or a later change back, marks it explicitly set.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetValidateChecksum;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _validateChecksum)) {
                            this._isValidateChecksumExplicitlySet = true;
                        }

                        _validateChecksum = value;
                        return;
                    }

                    if ((value != _validateChecksum)) {
                        bool oldValue;
                        oldValue = _validateChecksum;
                        _validateChecksum = value;
                        this._isValidateChecksumExplicitlySet = true;
                        VulcanOnPropertyChanged("ValidateChecksum", oldValue, _validateChecksum);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ValidateChecksum"));
                        }
                    }
                }
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            // Looks up by exact name. The flag is returned boxed as a bool, and unknown names go
            // to the base class.
            if ((propertyName == "RelativePath")) {
                return this.RelativePath;
            }

            if ((propertyName == "FileHash")) {
                return this.FileHash;
            }

            if ((propertyName == "ValidateChecksum")) {
                return this.ValidateChecksum;
            }

            return base.GetPropertyValue(propertyName);
        }

        // VulcanAstNodeInitializeMethodGenerator
        private void InitializeAstNode() {
            // Sets the field directly and bypasses the setter. A new entry therefore starts with
            // checksum validation on, is not marked explicitly set and raises no change event.
            this._validateChecksum = true;
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, 
                System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The base class copies its members before the target's type is checked.
            base.DuplicateInto(targetItem, duplicateMapping);
            if ((targetItem == null || (typeof(BspcapFileEntry).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }

            BspcapFileEntry castTargetItem;
            castTargetItem = ((BspcapFileEntry)(targetItem));
            // Values are copied through the setters. A read-only target keeps its own values, and
            // an editable one raises a change notification for each value that differs.
            castTargetItem.RelativePath = this.RelativePath;
            castTargetItem.FileHash = this.FileHash;
            castTargetItem.ValidateChecksum = this.ValidateChecksum;
        }

        // VulcanAstNodeToJsonMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, 
                System.Collections.Generic.Dictionary<string, string> overrideProperties, 
                ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, 
                bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, 
                bool includeNullValues, bool includeEmptyCollections) {
            // Base members are written first and set includeLeadingComma for the properties below.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, 
                        includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, 
                        includeNullValues, includeEmptyCollections);
            // A null path is left out unless includeNullValues is set, and then it is written as
            // the literal null. A non-null path is JSON-escaped and quoted.
            if ((this.RelativePath != null || includeNullValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "relativePath" : "RelativePath", 
                            this.RelativePath == null ? "null" : "\"" + this.RelativePath.JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            // The hash follows the same rule. For example, a FileHash of ab written after an
            // earlier property appends ,"FileHash": "ab".
            if ((this.FileHash != null || includeNullValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "fileHash" : "FileHash", 
                            this.FileHash == null ? "null" : "\"" + this.FileHash.JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            // True is the default and is written only when includeDefaultValues is set.
            // bool.ToString gives True or False, so lowering it produces the JSON literals true
            // and false.
            if ((this.ValidateChecksum != true || includeDefaultValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "validateChecksum" : "ValidateChecksum", 
                            this.ValidateChecksum.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
        }

        // AstNodeXmlParsePathMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Only a single segment without a slash is resolved here, and each of the three names
            // maps to its property on BspcapFileEntry. Anything else goes to NamedBspcapItem.
            if ((input.IndexOf("/", StringComparison.Ordinal) < 0)) {
                if ((input == "RelativePath")) {
                    return typeof(BspcapFileEntry).GetProperty("RelativePath");
                }

                if ((input == "FileHash")) {
                    return typeof(BspcapFileEntry).GetProperty("FileHash");
                }

                if ((input == "ValidateChecksum")) {
                    return typeof(BspcapFileEntry).GetProperty("ValidateChecksum");
                }
            }

            return NamedBspcapItem.GetReflectionInfoFromXmlParsePath(input);
        }

        // VulcanAstNodeStructureEqualsGenerator
        public override bool StructureEquals(object value) {
            BspcapFileEntry t;
            // Null, and objects that are not file entries, compare unequal.
            t = (value as BspcapFileEntry);
            return t != null && this.StructureEquals(t);
        }

        // VulcanAstNodeStructureEqualsGenerator
        private bool StructureEquals(BspcapFileEntry value) {
            // Compares base members first, then path and hash by ordinal string content, then the
            // flag, and returns false at the first difference.
            if (base.StructureEquals(value) == false) {
                return false;
            }

            if ((this.RelativePath != value.RelativePath)) {
                return false;
            }

            if ((this.FileHash != value.FileHash)) {
                return false;
            }

            if ((this.ValidateChecksum != value.ValidateChecksum)) {
                return false;
            }

            return true;
        }

        // AstNodeFriendlyTypeNameMethod
        public static new string FriendlyTypeNameStatic {
            get {
                return "BspcapFileEntry";
            }
        }

        // AstNodeFriendlyTypeNameMethod
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return FriendlyTypeNameStatic;
            }
        }

        // ExtendedAttributeParsingGenerator
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, 
                ParserContext context) {
            if ((attribute.Name == "RelativePath")) {
                // The attribute text is taken verbatim. An empty attribute gives an empty string
                // rather than null, and GetBimlAttributeFragment later writes it back as an empty
                // attribute.
                this.RelativePath = attribute.Value;
                // Each recognised attribute is annotated with this node and the property name,
                // then returns without reaching the base parser.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("RelativePath");
                return;
            }

            if ((attribute.Name == "FileHash")) {
                this.FileHash = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FileHash");
                return;
            }

            if ((attribute.Name == "ValidateChecksum")) {
                bool parsedAttributeValue;
                // bool.TryParse accepts true or false in any letter case. Any other text keeps the
                // current value, which is true for a fresh entry, but the attribute is still
                // annotated.
                if (bool.TryParse(attribute.Value, out parsedAttributeValue)) {
                    this.ValidateChecksum = parsedAttributeValue;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ValidateChecksum");
                return;
            }

            // Attributes not named above are passed to the base class.
            base.ParseAttribute(attribute, context);
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static string RelativePathDefaultValue {
            get {
                return null;
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static string FileHashDefaultValue {
            get {
                return null;
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static bool ValidateChecksumDefaultValue {
            // Must stay in step with InitializeAstNode and with the literal true tests in GetJson
            // and GetBimlAttributeFragment.
            get {
                return true;
            }
        }

        // VulcanAdvancedMethodGenerator
        public static new object GetDefaultValue(string propertyName) {
            // Names match exactly; any other name goes to NamedBspcapItem.
            if ((propertyName == "RelativePath")) {
                return BspcapFileEntry.RelativePathDefaultValue;
            }

            if ((propertyName == "FileHash")) {
                return BspcapFileEntry.FileHashDefaultValue;
            }

            if ((propertyName == "ValidateChecksum")) {
                return BspcapFileEntry.ValidateChecksumDefaultValue;
            }

            return NamedBspcapItem.GetDefaultValue(propertyName);
        }

        // VulcanAdvancedMethodGenerator
        public static new T GetDefaultValue<T>(string propertyName) {
            // The cast needs the exact type. GetDefaultValue<bool>("ValidateChecksum") returns
            // true, and GetDefaultValue<string>("FileHash") gives null. Asking for a value type
            // with a string property name throws, because null cannot be unboxed.
            return (T)BspcapFileEntry.GetDefaultValue(propertyName);
        }

        // AstNodeGetBimlAttributesFragmentMethod
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) {
            base.GetBimlAttributeFragment(builder);
            // Null values are omitted, so parsing the output leaves them null. Non-null values,
            // empty ones included, are escaped for attribute use.
            if ((this.RelativePath != null)) {
                builder.Append(" RelativePath=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.RelativePath));
            }

            if ((this.FileHash != null)) {
                builder.Append(" FileHash=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.FileHash));
            }

            // Only false is written, as the lowercase text that bool.TryParse in ParseAttribute
            // reads back. True is omitted, and a freshly constructed entry already holds it.
            if ((this.ValidateChecksum != true)) {
                builder.Append(" ValidateChecksum=\"{0}\"", this.ValidateChecksum.ToString().ToLowerInvariant());
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            // Explicit interface implementation that forwards to the base class's method.
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
