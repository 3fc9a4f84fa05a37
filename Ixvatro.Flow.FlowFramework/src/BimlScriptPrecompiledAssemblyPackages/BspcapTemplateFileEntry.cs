/*
 * Holds one template-file entry of a package as a node of the framework's item tree. It has two
 * class-name strings read from XML attributes and an optional settings child parsed from a nested
 * element. Each setter accepts a write only when the node is writable, records the write, and
 * raises change notifications. The parse methods fill these properties, and the duplication, JSON,
 * equality and Biml fragment methods read them back, each calling the base class first so
 * inherited file-entry data comes ahead of this type's own. The settings child is also exposed to
 * tree walks through DefinedAstNodes and GetAllItemsReferencedByDefinedSuccessors.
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
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Online;
    using Ixvatro.Utility.Xml;


    /// <summary>
    /// A BimlScript file compiled into the package assembly. ClassName names the compiled template
    /// class and TierFilteredClassName the class compiled for the tier-filtered run.
    /// </summary>
    public class BspcapTemplateFileEntry : BspcapFileEntry, IReferenceableItem, IFrameworkItem {

        // VulcanPropertyDeclaration
        private string _className;

        // VulcanPropertyDeclaration
        private bool _isClassNameExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetClassName;

        // VulcanPropertyDeclaration
        private string _tierFilteredClassName;

        // VulcanPropertyDeclaration
        private bool _isTierFilteredClassNameExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetTierFilteredClassName;

        // VulcanPropertyDeclaration
        private BscapTemplateFileEntrySettings _templateSettings;

        /// <summary>
        /// The base constructor runs before InitializeAstNode, whose body is empty, so a new entry
        /// starts with both class names null and no settings child, which matches the values the
        /// default-value properties report.
        /// </summary>
        public BspcapTemplateFileEntry(IFrameworkItem parentItem) : 
                base(parentItem) {
            this.InitializeAstNode();
        }

        // AstAttributePropertyGenerator
        [AstXNameBinding("ClassName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ClassName {
            get {
                return this._className;
            }
            set {
                // A write is accepted only when the node is not read-only or the global override
                // flag is on. Otherwise the assignment is dropped without a count, a flag change
                // or any event.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    // The counter rises on every accepted write, including one that assigns the
                    // current value, so it counts writes rather than changes.
                    ++this._countSetClassName;
                    // With all change infrastructure disabled, the value is stored and the setter
                    // returns before any notification. The explicitly-set flag still flips, but
                    // only when the value actually differs.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _className)) {
                            this._isClassNameExplicitlySet = true;
                        }

                        _className = value;
                        return;
                    }

                    // String inequality compares by value. Example: if the current value is "A",
                    // assigning "A" only raises the count from 0 to 1, while assigning "B" sets
                    // the flag and fires both notifications.
                    if ((value != _className)) {
                        string oldValue;
                        oldValue = _className;
                        _className = value;
                        this._isClassNameExplicitlySet = true;
                        // The field is updated before the notification, so a handler that reads
                        // ClassName sees the new value, and the old value is passed alongside it.
                        VulcanOnPropertyChanged("ClassName", oldValue, _className);
                        // The singleton notification goes to an optional target. When no target is
                        // attached, only the local change event runs.
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ClassName"));
                        }
                    }
                }
            }
        }

        // AstAttributePropertyGenerator
        [AstXNameBinding("TierFilteredClassName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TierFilteredClassName {
            get {
                return this._tierFilteredClassName;
            }
            set {
                // TierFilteredClassName follows the same gate, counter, explicitly-set flag and
                // notification order as ClassName.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetTierFilteredClassName;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _tierFilteredClassName)) {
                            this._isTierFilteredClassNameExplicitlySet = true;
                        }

                        _tierFilteredClassName = value;
                        return;
                    }

                    if ((value != _tierFilteredClassName)) {
                        string oldValue;
                        oldValue = _tierFilteredClassName;
                        _tierFilteredClassName = value;
                        this._isTierFilteredClassNameExplicitlySet = true;
                        VulcanOnPropertyChanged("TierFilteredClassName", oldValue, _tierFilteredClassName);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TierFilteredClassName"));
                        }
                    }
                }
            }
        }

        // UserDefinedAttributePropertyGenerator
        [AstXNameBinding("TemplateSettings", PropertyRole.Definition, SchemaType.Child, false)]
        public BscapTemplateFileEntrySettings TemplateSettings {
            get {
                return this._templateSettings;
            }
            set {
                // Unlike the two string properties, TemplateSettings keeps no write counter and no
                // explicitly-set flag, so only the gate and the notifications apply.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // In this mode the child is stored as it is, without the XML-mapping
                        // update that the notifying branch below performs.
                        this._templateSettings = value;
                        return;
                    }

                    if ((this._templateSettings != value)) {
                        BscapTemplateFileEntrySettings oldValue;
                        oldValue = this._templateSettings;
                        this._templateSettings = value;
                        // A new non-null child is tagged with the property name it is held under,
                        // so its XML mapping records its placement. Assigning null leaves the
                        // previous child's mapping as it was.
                        if ((this._templateSettings != null)) {
                            this._templateSettings.XmlMapping.PropertyName = "TemplateSettings";
                        }

                        VulcanOnPropertyChanged("TemplateSettings", oldValue, this._templateSettings);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TemplateSettings"));
                        }
                    }
                }
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            // The name is matched exactly and case-sensitively against this type's three
            // properties. Any other name goes to the base class, so inherited properties resolve
            // there.
            if ((propertyName == "ClassName")) {
                return this.ClassName;
            }

            if ((propertyName == "TierFilteredClassName")) {
                return this.TierFilteredClassName;
            }

            if ((propertyName == "TemplateSettings")) {
                return this.TemplateSettings;
            }

            return base.GetPropertyValue(propertyName);
        }

        // VulcanAstNodeInitializeMethodGenerator
        private void InitializeAstNode() {
        }

        // AstNodeSuccessorsMethod
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes() {
            // The method starts from the base list of defined nodes and appends the settings child
            // when one is present. A new collection is built on each call.
            VulcanCollection<IFrameworkItem> retVal;
            retVal = new VulcanCollection<IFrameworkItem>();
            retVal.AddRange(base.DefinedAstNodes());
            if ((this._templateSettings != null)) {
                retVal.Add(this._templateSettings);
            }

            return retVal;
        }

        // AstNodeSchemaLocalNameMethod
        public override string GetSchemaLocalName() {
            // An entry held in a Files collection, or one with no recorded property name, is
            // written as a TemplateFile element. Any other placement uses the base naming.
            if ((this.XmlMapping.PropertyName == "Files" || this.XmlMapping.PropertyName == null)) {
                return "TemplateFile";
            }

            return base.GetSchemaLocalName();
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, 
                System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The base class copies inherited data into the target first, and the type check comes
            // after that copy.
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target, or one whose type does not derive from this type, is rejected with
            // ArgumentException.
            if ((targetItem == null || (typeof(BspcapTemplateFileEntry).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }

            BspcapTemplateFileEntry castTargetItem;
            castTargetItem = ((BspcapTemplateFileEntry)(targetItem));
            // The class names are assigned through the target's setters. A read-only target
            // therefore keeps its old values unless the override flag is on, and each changed
            // value raises the target's events.
            castTargetItem.ClassName = this.ClassName;
            castTargetItem.TierFilteredClassName = this.TierFilteredClassName;
            if ((this.TemplateSettings == null)) {
                castTargetItem.TemplateSettings = null;
            }
            else if (duplicateMapping.ContainsKey(this.TemplateSettings)) {
                // When the mapping already holds a duplicate for the settings child, the target
                // points at that duplicate, and the child then copies its own data into it
                // recursively.
                castTargetItem.TemplateSettings = ((BscapTemplateFileEntrySettings)(duplicateMapping[this.TemplateSettings]));
                this.TemplateSettings.DuplicateInto(duplicateMapping[this.TemplateSettings], duplicateMapping);
            }
            else {
                // When the mapping has no duplicate for the child, the target shares this entry's
                // settings instance rather than receiving a copy.
                castTargetItem.TemplateSettings = this.TemplateSettings;
            }
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // This builds an empty entry under the given parent that carries only the XML
            // placement, that is, the property name and the element name. Its property values stay
            // at their defaults until DuplicateInto fills them.
            return new BspcapTemplateFileEntry(parentItem) {
                    XmlMapping = {
                            PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName}};
        }

        // VulcanAstNodeToJsonMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, 
                System.Collections.Generic.Dictionary<string, string> overrideProperties, 
                ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, 
                bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, 
                bool includeNullValues, bool includeEmptyCollections) {
            // Pairs are appended into an object body that the caller has opened. The ref flag
            // records whether a pair has already been written, so each later pair gets a leading
            // comma.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, 
                        includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, 
                        includeNullValues, includeEmptyCollections);
            // A null class name is skipped unless includeNullValues is set, in which case it is
            // written as a bare null. Example: with ClassName "Foo", camelCaseNames on and a comma
            // pending, the output is ,"className": "Foo".
            if ((this.ClassName != null || includeNullValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "className" : "ClassName", 
                            this.ClassName == null ? "null" : "\"" + this.ClassName.JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            if ((this.TierFilteredClassName != null || includeNullValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "tierFilteredClassName" : "TierFilteredClassName", 
                            this.TierFilteredClassName == null ? "null" : "\"" + this.TierFilteredClassName.JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            if ((this.TemplateSettings == null)) {
                if (includeNullValues) {
                    builder.AppendFormat("{0}\"{1}\": null", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "templateSettings" : "TemplateSettings");
                    includeLeadingComma = true;
                }
            }
            else {
                // A settings child is written as a nested object. Its pairs start with a fresh
                // comma flag set to false, because its first pair needs no comma, and the closing
                // brace is followed by a line break.
                builder.AppendFormat("{0}\"{1}\": {{ ", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "templateSettings" : "TemplateSettings");
                bool subordinateIncludeLeadingComma = false;
                this.TemplateSettings.GetJson(builder, overrideProperties, ref subordinateIncludeLeadingComma, includeGuid, includeScopedName, camelCaseNames, 
                            includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
                builder.AppendLine(" } ");
                includeLeadingComma = true;
            }
        }

        // AstNodeXmlParsePathMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            int separatorIndex;
            // This resolves a slash-separated path to the reflection member it names, and a null
            // input throws at IndexOf. Example: "ClassName" returns that property, while
            // "TemplateSettings/X" hands "X" to the settings type's lookup.
            separatorIndex = input.IndexOf("/", StringComparison.Ordinal);
            if ((separatorIndex < 0)) {
                if ((input == "ClassName")) {
                    return typeof(BspcapTemplateFileEntry).GetProperty("ClassName");
                }

                if ((input == "TierFilteredClassName")) {
                    return typeof(BspcapTemplateFileEntry).GetProperty("TierFilteredClassName");
                }

                if ((input == "TemplateSettings")) {
                    return typeof(BspcapTemplateFileEntry).GetProperty("TemplateSettings");
                }
            }
            else {
                if ((input.Substring(0, separatorIndex) == "TemplateSettings")) {
                    return BscapTemplateFileEntrySettings.GetReflectionInfoFromXmlParsePath(input.Substring(separatorIndex + 1));
                }
            }

            // Unmatched names, and multi-segment paths whose first segment is not
            // TemplateSettings, fall back to the base lookup with the whole input.
            return BspcapFileEntry.GetReflectionInfoFromXmlParsePath(input);
        }

        // VulcanAstNodeStructureEqualsGenerator
        public override bool StructureEquals(object value) {
            BspcapTemplateFileEntry t;
            t = (value as BspcapTemplateFileEntry);
            // A null value or a value of another type compares unequal. Otherwise the typed
            // overload below compares the two entries property by property.
            return t != null && this.StructureEquals(t);
        }

        // VulcanAstNodeStructureEqualsGenerator
        private bool StructureEquals(BspcapTemplateFileEntry value) {
            // Inherited structure must match first. The class names are then compared by ordinal
            // string value, and null equals only null.
            if (base.StructureEquals(value) == false) {
                return false;
            }

            if ((this.ClassName != value.ClassName)) {
                return false;
            }

            if ((this.TierFilteredClassName != value.TierFilteredClassName)) {
                return false;
            }

            // Two null children, or the same instance, pass without further checks, and a null
            // child on this side only fails. In every other case the child's own StructureEquals
            // decides, including when the other entry's child is null.
            if ((Object.ReferenceEquals(this.TemplateSettings, value.TemplateSettings) == false)) {
                if (((this.TemplateSettings == null) 
                            || (this.TemplateSettings.StructureEquals(value.TemplateSettings) == false))) {
                    return false;
                }
            }

            return true;
        }

        // AstNodeFriendlyTypeNameMethod
        public static new string FriendlyTypeNameStatic {
            get {
                return "BspcapTemplateFileEntry";
            }
        }

        // AstNodeFriendlyTypeNameMethod
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                // The static name hides the base static of the same name. This virtual property
                // returns it, so a call through a base reference still yields this type's name.
                return FriendlyTypeNameStatic;
            }
        }

        // VulcanGetAllItemsReferencedByDefinedSuccessorsMethodGenerator
        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors() {
            System.Collections.Generic.List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> retVal = new System.Collections.Generic.List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            // References from the base successors come first, followed by those of the settings
            // child when one exists. The list is rebuilt on each call.
            retVal.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            if ((this.TemplateSettings != null)) {
                retVal.AddRange(this.TemplateSettings.GetAllItemsReferencedByDefinedSuccessors());
            }

            return retVal;
        }

        // ExtendedAttributeParsingGenerator
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, 
                ParserContext context) {
            // A recognised attribute is stored through its setter and then annotated with this
            // entry and the property name, which ties the XML attribute to the item and property
            // it fed. The match uses an unqualified XName, so a namespaced attribute with the same
            // local name goes to the base parser.
            if ((attribute.Name == "ClassName")) {
                this.ClassName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ClassName");
                return;
            }

            if ((attribute.Name == "TierFilteredClassName")) {
                this.TierFilteredClassName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("TierFilteredClassName");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        // UserDefinedParseMethodGenerator
        protected override void ParseChild(System.Xml.Linq.XElement child, ParserContext context) {
            // Only a TemplateSettings element in the language's default namespace is handled here.
            // Every other element goes to the base parser.
            if ((child.Name == System.Xml.Linq.XName.Get("TemplateSettings", 
                        context.LanguageSettings.DefaultXmlNamespace))) {
                BscapTemplateFileEntrySettings childItem;
                // The child gets this entry as its parent, plus the source file, placement name
                // and change-tracking setting, before it parses, so all of these are in place
                // while it reads its own content.
                childItem = new BscapTemplateFileEntrySettings(this);
                childItem.BimlFile = context.BimlFile;
                childItem.XmlMapping.PropertyName = "TemplateSettings";
                childItem.XmlMapping.FlowFile = context.BimlFile;
                childItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext childContext;
                // The child parses through a sub-context bound to the element and the child.
                // TemplateSettings is assigned only after parsing, so a parse that throws leaves
                // the old value, and a second TemplateSettings element replaces the first.
                childContext = context.CreateSubContext(child, childItem);
                childItem.ParseInto(childContext);
                this.TemplateSettings = childItem;
            }
            else {
                base.ParseChild(child, context);
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static string ClassNameDefaultValue {
            get {
                return null;
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static string TierFilteredClassNameDefaultValue {
            get {
                return null;
            }
        }

        // VulcanAdvancedMethodGenerator
        public static new object GetDefaultValue(string propertyName) {
            // This returns the defaults of the two string properties and hands every other name,
            // TemplateSettings included, to the base lookup.
            if ((propertyName == "ClassName")) {
                return BspcapTemplateFileEntry.ClassNameDefaultValue;
            }

            if ((propertyName == "TierFilteredClassName")) {
                return BspcapTemplateFileEntry.TierFilteredClassNameDefaultValue;
            }

            return BspcapFileEntry.GetDefaultValue(propertyName);
        }

        // VulcanAdvancedMethodGenerator
        public static new T GetDefaultValue<T>(string propertyName) {
            // The boxed default is cast to T. A T that does not match throws InvalidCastException,
            // and a value-type T throws when the default is null.
            return (T)BspcapTemplateFileEntry.GetDefaultValue(propertyName);
        }

        // AstNodeGetBimlAttributesFragmentMethod
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) {
            // Attributes are appended after the base ones, null class names are left out, and
            // values are escaped for XML attributes. Example: ClassName Foo adds  ClassName="Foo"
            // with a leading space.
            base.GetBimlAttributeFragment(builder);
            if ((this.ClassName != null)) {
                builder.Append(" ClassName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.ClassName));
            }

            if ((this.TierFilteredClassName != null)) {
                builder.Append(" TierFilteredClassName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.TierFilteredClassName));
            }
        }

        // AstNodeGetBimlChildFragmentMethod
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) {
            bool hasElementChildren;
            // This reports whether any child element was written by combining the base result with
            // the settings child, which is written at the same indentation that was passed in.
            hasElementChildren = base.GetBimlChildFragment(builder, indentCount);
            if ((this.TemplateSettings != null)) {
                hasElementChildren = true;
                this.TemplateSettings.GetBimlFragment(builder, indentCount, false);
            }

            return hasElementChildren;
        }

        // AstNodeHasAnyBimlChildNodesMethod
        protected override bool HasAnyBimlChildNodes() {
            // The settings child is checked first, and the base class is asked only when that
            // child is absent.
            return (this.TemplateSettings != null) || base.HasAnyBimlChildNodes();
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            // This explicit interface implementation forwards to the base class's method of the
            // same name.
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
