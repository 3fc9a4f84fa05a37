/*
 * Holds a single integer setting, Tier, and implements the framework-item contract around it. That
 * contract covers reading it from an XML attribute, writing it out as Biml and JSON, default
 * lookup, structural equality and duplication. ParseAttribute and DuplicateInto change Tier
 * through its setter, so both obey the read-only check and raise change notifications. Duplication
 * first asks SymbolTable for a source-to-copy mapping and then copies Tier into the mapped target.
 * Copying, merging and incremental XML emission all throw NotImplementedException.
 */
namespace Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Xml;


    /// <summary>
    /// The template settings a BimlScript file was compiled with. Tier is handed back to the
    /// template settings when the compiled template is taken from the package.
    /// </summary>
    public class BscapTemplateFileEntrySettings : BspcapItem, IFrameworkItem {

        // VulcanPropertyDeclaration
        private int _tier;

        // VulcanPropertyDeclaration
        private bool _isTierExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetTier;

        /// <summary>
        /// InitializeAstNode writes the field directly, bypassing the setter. A new instance
        /// therefore starts with Tier 0, the explicit-set flag false, the set counter 0 and no
        /// change event raised.
        /// </summary>
        public BscapTemplateFileEntrySettings(IFrameworkItem parentItem) : 
                base(parentItem) {
            this.InitializeAstNode();
        }

        // AstAttributePropertyGenerator
        [AstXNameBinding("Tier", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Tier {
            get {
                return this._tier;
            }
            set {
                // Writes to a read-only node are silently dropped unless the global override is
                // on.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    // The counter counts every permitted write, including writes of the current
                    // value. Setting 0 on a new node gives a count of 1 while the explicit-set
                    // flag stays false.
                    ++this._countSetTier;
                    // With change events globally disabled, the value is stored without
                    // notification, and the flag is raised only if the value actually differs.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _tier)) {
                            this._isTierExplicitlySet = true;
                        }

                        _tier = value;
                        return;
                    }

                    // Assigning an equal value raises no event and leaves the explicit-set flag as
                    // it was.
                    if ((value != _tier)) {
                        int oldValue;
                        oldValue = _tier;
                        _tier = value;
                        this._isTierExplicitlySet = true;
                        // The field is updated before any notification is raised, so handlers
                        // already read the new value. The node-level event fires first, then the
                        // attached notification target, if there is one, is told.
                        VulcanOnPropertyChanged("Tier", oldValue, _tier);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Tier"));
                        }
                    }
                }
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            // Names are compared exactly and case-sensitively; any other name is resolved by the
            // base class.
            if ((propertyName == "Tier")) {
                return this.Tier;
            }

            return base.GetPropertyValue(propertyName);
        }

        // AstPassthroughMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
            // Copying, merging and incremental XML emission are unavailable on this type, so
            // callers must not reach these methods with it.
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
            // Zero matches TierDefaultValue. The JSON and Biml writers also treat zero as the
            // value to omit.
            this._tier = 0;
        }

        // AstNodeSchemaLocalNameMethod
        public override string GetSchemaLocalName() {
            // The local name is "TemplateSettings" when the node is mapped under that property
            // name or has no mapped property name. Any other mapping is resolved by the base
            // class.
            if ((this.XmlMapping.PropertyName == "TemplateSettings" || this.XmlMapping.PropertyName == null)) {
                return "TemplateSettings";
            }

            return base.GetSchemaLocalName();
        }

        // AstNodeDuplicateMethod
        public override IFrameworkItem Duplicate() {
            // Every shorter Duplicate overload funnels into the four-argument one. They default
            // the parent to the current parent and start an empty mapping.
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
            // The next line reads duplicateMapping[this], so this call must leave an entry for
            // this node. Otherwise the dictionary indexer throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, 
                System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The base fields are copied first. The target must then be this type or a subclass; a
            // null target or a target of another type gets an ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            if ((targetItem == null || (typeof(BscapTemplateFileEntrySettings).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }

            BscapTemplateFileEntrySettings castTargetItem;
            castTargetItem = ((BscapTemplateFileEntrySettings)(targetItem));
            // The copy goes through the setter, so a read-only target keeps its value and a
            // writable one raises change events.
            castTargetItem.Tier = this.Tier;
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // The husk is a new instance with Tier 0 and only the XML mapping names copied. Tier
            // is filled in later by DuplicateInto.
            return new BscapTemplateFileEntrySettings(parentItem) {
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
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, 
                        includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, 
                        includeNullValues, includeEmptyCollections);
            // Tier is omitted when it is 0 unless includeDefaultValues is set. For Tier 3 with
            // camelCaseNames and a pending comma, the method appends ,"tier": 3 and sets
            // includeLeadingComma to true so the next property is separated.
            if ((this.Tier != 0 || includeDefaultValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "tier" : "Tier", 
                            this.Tier.ToString(System.Globalization.CultureInfo.InvariantCulture));
                includeLeadingComma = true;
            }
        }

        // AstNodeXmlParsePathMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Only a flat name can match Tier; any input containing a slash goes straight to the
            // base lookup.
            if ((input.IndexOf("/", StringComparison.Ordinal) < 0)) {
                if ((input == "Tier")) {
                    return typeof(BscapTemplateFileEntrySettings).GetProperty("Tier");
                }
            }

            return BspcapItem.GetReflectionInfoFromXmlParsePath(input);
        }

        // VulcanAstNodeStructureEqualsGenerator
        public override bool StructureEquals(object value) {
            // The as cast turns objects of other types into null, so those compare as false
            // instead of throwing.
            BscapTemplateFileEntrySettings t;
            t = (value as BscapTemplateFileEntrySettings);
            return t != null && this.StructureEquals(t);
        }

        // VulcanAstNodeStructureEqualsGenerator
        private bool StructureEquals(BscapTemplateFileEntrySettings value) {
            // Base state is compared first, so Tier equality alone is not enough.
            if (base.StructureEquals(value) == false) {
                return false;
            }

            if ((this.Tier != value.Tier)) {
                return false;
            }

            return true;
        }

        // AstNodeFriendlyTypeNameMethod
        public static new string FriendlyTypeNameStatic {
            get {
                return "BscapTemplateFileEntrySettings";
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
            // If TryParse fails, Tier keeps its value; for example, Tier="abc" leaves it at 0.
            // Either way the attribute is annotated and consumed here, and it is never passed to
            // the base parser.
            if ((attribute.Name == "Tier")) {
                System.Int32 parsedAttributeValue;
                if (int.TryParse(attribute.Value, out parsedAttributeValue)) {
                    this.Tier = parsedAttributeValue;
                }

                // The annotations link the attribute back to this node and to the property name
                // Tier.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Tier");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static int TierDefaultValue {
            get {
                return 0;
            }
        }

        // VulcanAdvancedMethodGenerator
        public static new object GetDefaultValue(string propertyName) {
            // Names other than Tier are resolved by the base class's default lookup.
            if ((propertyName == "Tier")) {
                return BscapTemplateFileEntrySettings.TierDefaultValue;
            }

            return BspcapItem.GetDefaultValue(propertyName);
        }

        // VulcanAdvancedMethodGenerator
        public static new T GetDefaultValue<T>(string propertyName) {
            // The result is cast to T, so T must match the stored type exactly.
            // GetDefaultValue<long>("Tier") throws InvalidCastException, because a boxed int
            // cannot be unboxed as long.
            return (T)BscapTemplateFileEntrySettings.GetDefaultValue(propertyName);
        }

        // AstNodeGetBimlAttributesFragmentMethod
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) {
            base.GetBimlAttributeFragment(builder);
            // The attribute is written only for a nonzero Tier, using the invariant culture. For
            // example, Tier 5 appends Tier="5" with a leading space.
            if ((this.Tier != 0)) {
                builder.Append(" Tier=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.Tier.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            // The explicit interface member forwards to the base implementation unchanged.
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
