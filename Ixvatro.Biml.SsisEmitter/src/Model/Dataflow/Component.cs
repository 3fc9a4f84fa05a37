/*
 * Models one dataflow component in a pipeline as a framework AST node: seven scalar attributes
 * plus three child collections (inputs, connections, outputs). ParseAttribute and ParseChild fill
 * the node from XML, Validate checks that a class id was supplied, and GetBimlFragment writes it
 * back out, leaving out attributes that match the per-instance DefaultValues table. Every writable
 * property follows the same setter pattern: a read-only gate, a set counter and a change
 * notification to the framework and to PropertyChangeNotificationTarget. The Duplicate overloads,
 * StructureEquals and the collection-changed handlers walk the three collections in the same
 * order: inputs, connections, outputs.
 */
namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Ixvatro.Biml.SsisEmitter;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Platform;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Utility.Tuples;
    
    public partial class Component : PipelinePropertyProvider {
        
        /// <summary>
        /// Backing value for the required componentClassID attribute; it is null until a value is
        /// assigned.
        /// </summary>
        private string _componentClassId;
        
        /// <summary>
        /// Becomes true on the first notifying assignment to ComponentClassId, so that first
        /// assignment raises a change notification even when the value equals the current one (for
        /// example null to null).
        /// </summary>
        private bool __isNotFirstSet__componentClassId;
        
        /// <summary>
        /// Counts every assignment that passes the read-only gate, changed value or not; Validate
        /// reports a missing ComponentClassId when this is still zero.
        /// </summary>
        private int _countSetComponentClassId;
        
        /// <summary>
        /// LocaleId keeps an int value, a flag that turns true only when a set actually changes the
        /// value, and a counter of assignments that passed the read-only gate.
        /// </summary>
        private int _localeId;
        
        private bool _isLocaleIdExplicitlySet;
        
        private int _countSetLocaleId;
        
        /// <summary>
        /// UsesDispositions keeps the same trio of value, explicit-set flag and assignment counter
        /// as the other scalar properties.
        /// </summary>
        private bool _usesDispositions;
        
        private bool _isUsesDispositionsExplicitlySet;
        
        private int _countSetUsesDispositions;
        
        /// <summary>
        /// Stored as a string rather than a bool; its default is produced by Utility.ConvertValue
        /// for the chosen SSIS version.
        /// </summary>
        private string _validateExternalMetadata;
        
        private bool _isValidateExternalMetadataExplicitlySet;
        
        private int _countSetValidateExternalMetadata;
        
        /// <summary>
        /// Version and PipelineVersion each keep value, explicit-set flag and counter; both are
        /// emitted only when they differ from the DefaultValues entry and are non-zero.
        /// </summary>
        private int _version;
        
        private bool _isVersionExplicitlySet;
        
        private int _countSetVersion;
        
        private int _pipelineVersion;
        
        private bool _isPipelineVersionExplicitlySet;
        
        private int _countSetPipelineVersion;
        
        /// <summary>
        /// ContactInfo keeps value, explicit-set flag and counter; a null value is never written as
        /// an attribute once DefaultValues holds an entry for it.
        /// </summary>
        private string _contactInfo;
        
        private bool _isContactInfoExplicitlySet;
        
        private int _countSetContactInfo;
        
        /// <summary>
        /// The three child collections are created once in InitializeAstNode and exposed through
        /// read-only properties, so callers change their contents but never replace them.
        /// </summary>
        private VulcanCollection<Input> _inputs;
        
        private VulcanCollection<Connection> _connections;
        
        private VulcanCollection<Output> _outputs;
        
        /// <summary>
        /// Backing value for IsInBrokenLiveBimlScript, which is not an XML attribute and takes no
        /// part in parsing, emission or StructureEquals.
        /// </summary>
        private bool _isInBrokenLiveBimlScript;

        /// <summary>
        /// Collections are built before defaults are filled in. DefaultValues gets its entries only
        /// when the context targets Ssis2016 or later; for older versions, whatever the base type
        /// puts there is left unchanged.
        /// </summary>
        public Component(IFrameworkItem parentItem, Context context) : 
                base(parentItem, context) {
            this.InitializeAstNode();
            // Older targets skip PopulateDefaultValues. If DefaultValues is then null or empty,
            // GetBimlAttributeFragment writes every attribute.
            if ((context.SsisVersion >= Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2016)) {
                this.PopulateDefaultValues(SsisVersion.Ssis2016);
            }
        }
        
        /// <summary>
        /// This constructor always fills the Ssis2016 defaults, whatever version the surrounding
        /// document targets; DuplicateHusk relies on it.
        /// </summary>
        public Component(IFrameworkItem parentItem) : 
                base(parentItem) {
            this.InitializeAstNode();
            this.PopulateDefaultValues(SsisVersion.Ssis2016);
        }
        
        /// <summary>
        /// Resolves an output reference in two passes. A Name match returns the numeric ID in
        /// invariant culture, and a RefId match returns the RefId itself. When neither matches it
        /// returns the string "0".
        /// </summary>
        public string GetOutputId(string name) {
            Output match = this.outputs.FirstOrDefault(item => (item.Name == name));
            if ((match != null)) {
                return match.ID.ToString(CultureInfo.InvariantCulture);
            }
            // Reached only when no output has this Name. Matching on RefId lets callers pass a
            // reference id instead of a name.
            match = this.outputs.FirstOrDefault(item => (item.RefId == name));
            if ((match != null)) {
                return match.RefId;
            }
            // Callers get "0" rather than null or an exception when nothing matches, so they must
            // check for that value themselves.
            return "0";
        }
        
        /// <summary>
        /// Same two-pass lookup as GetOutputId, plus a fallback: when exactly one input exists, an
        /// unmatched name resolves to that input. Example: the only input is named "A" and the call
        /// passes "B" with Ssis2016; the result is that input's RefId, while an older version
        /// yields its numeric ID.
        /// </summary>
        public string GetInputId(string name, SsisVersion ssisVersion) {
            Input match = this.inputs.FirstOrDefault(item => (item.Name == name));
            if ((match != null)) {
                return match.ID.ToString(CultureInfo.InvariantCulture);
            }
            match = this.inputs.FirstOrDefault(item => (item.RefId == name));
            if ((match != null)) {
                return match.RefId;
            }
            // With zero inputs, or two or more, an unmatched name falls through to "0", because
            // the right input cannot be picked.
            if ((this.inputs.Count == 1)) {
                // Which identifier is returned depends on the version: RefId from Ssis2016 onward,
                // the invariant-culture numeric ID before that.
                if ((ssisVersion >= SsisVersion.Ssis2016)) {
                    return this.inputs[0].RefId;
                }
                return this.inputs[0].ID.ToString(CultureInfo.InvariantCulture);
            }
            return "0";
        }
        
        /// <summary>
        /// Fills the per-instance DefaultValues table that GetBimlAttributeFragment compares
        /// against. Entries are string forms, so the comparisons there are string comparisons. It
        /// is called once per constructor, right after InitializeAstNode.
        /// </summary>
        private void PopulateDefaultValues(SsisVersion ssisVersion) {
            // LocaleId's emission default is "-1", unlike the static LocaleIdDefaultValue of 0.
            // Both a 0 and a -1 LocaleId are therefore left out of the output.
            DefaultValues.Add("ContactInfo", string.Empty);
            DefaultValues.Add("LocaleId", "-1");
            // The boolean defaults are turned to strings by Utility.ConvertValue for the given
            // version and are not plain bool.ToString() results.
            DefaultValues.Add("ValidateExternalMetadata", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(true, ssisVersion));
            DefaultValues.Add("PipelineVersion", "0");
            DefaultValues.Add("Version", "0");
            DefaultValues.Add("UsesDispositions", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(false, ssisVersion));
        }
        
        /// <summary>
        /// Required in practice: Validate reports an error if this setter never ran. It is also the
        /// only attribute GetBimlAttributeFragment always writes.
        /// </summary>
        [AstXNameBinding("componentClassID", PropertyRole.Optional, SchemaType.Attribute, false)]
        public string ComponentClassId {
            get {
                return this._componentClassId;
            }
            set {
                // Assignments to a read-only node are dropped silently, without counting or
                // notifying, unless the global override is on.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    // The counter goes up before the change check. Assigning the same value again
                    // still counts, and Validate relies on that.
                    this._countSetComponentClassId = (this._countSetComponentClassId + 1);
                    // With the change infrastructure turned off, the value is stored without any
                    // event, and __isNotFirstSet__componentClassId is not touched.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        this._componentClassId = value;
                    }
                    else {
                        // The first-set flag forces one notification even when the new value
                        // equals the current one, such as assigning null to a fresh node.
                        if (((this._componentClassId != value) 
                                    || (this.__isNotFirstSet__componentClassId == false))) {
                            // Set before the event fires, so any re-entrant set from a handler
                            // follows the normal changed-value rule.
                            this.__isNotFirstSet__componentClassId = true;
                            string oldValue = this._componentClassId;
                            this._componentClassId = value;
                            this.VulcanOnPropertyChanged("ComponentClassId", oldValue, this._componentClassId);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ComponentClassId"));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Like the other scalar setters, the explicit-set flag turns true only on a real change.
        /// Assigning 0 to a fresh node leaves it false but still increments the counter.
        /// </summary>
        [AstXNameBinding("localeId", PropertyRole.Optional, SchemaType.Attribute, false)]
        public int LocaleId {
            get {
                return this._localeId;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    this._countSetLocaleId = (this._countSetLocaleId + 1);
                    // In the event-free path the flag is updated before the store, because once
                    // the value is written the old-versus-new comparison is no longer possible.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((this._localeId != value)) {
                            this._isLocaleIdExplicitlySet = true;
                        }
                        this._localeId = value;
                    }
                    else {
                        // Notifying path: the old value is captured before the store so
                        // VulcanOnPropertyChanged receives both values. Then
                        // PropertyChangeNotificationTarget, if set, is told the property name.
                        if ((this._localeId != value)) {
                            int oldValue = this._localeId;
                            this._localeId = value;
                            this._isLocaleIdExplicitlySet = true;
                            this.VulcanOnPropertyChanged("LocaleId", oldValue, this._localeId);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("LocaleId"));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the LocaleId setter pattern exactly, for a bool.
        /// </summary>
        [AstXNameBinding("usesDispositions", PropertyRole.Optional, SchemaType.Attribute, false)]
        public bool UsesDispositions {
            get {
                return this._usesDispositions;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    this._countSetUsesDispositions = (this._countSetUsesDispositions + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // Setting false on a fresh node is not a change, so the explicit-set flag
                        // stays false.
                        if ((this._usesDispositions != value)) {
                            this._isUsesDispositionsExplicitlySet = true;
                        }
                        this._usesDispositions = value;
                    }
                    else {
                        if ((this._usesDispositions != value)) {
                            bool oldValue = this._usesDispositions;
                            this._usesDispositions = value;
                            this._isUsesDispositionsExplicitlySet = true;
                            this.VulcanOnPropertyChanged("UsesDispositions", oldValue, this._usesDispositions);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("UsesDispositions"));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same setter pattern. The comparison is ordinal string inequality, so a value
        /// differing only in case counts as a change.
        /// </summary>
        [AstXNameBinding("validateExternalMetadata", PropertyRole.Optional, SchemaType.Attribute, false)]
        public string ValidateExternalMetadata {
            get {
                return this._validateExternalMetadata;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    this._countSetValidateExternalMetadata = (this._countSetValidateExternalMetadata + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((this._validateExternalMetadata != value)) {
                            this._isValidateExternalMetadataExplicitlySet = true;
                        }
                        this._validateExternalMetadata = value;
                    }
                    else {
                        if ((this._validateExternalMetadata != value)) {
                            string oldValue = this._validateExternalMetadata;
                            this._validateExternalMetadata = value;
                            this._isValidateExternalMetadataExplicitlySet = true;
                            this.VulcanOnPropertyChanged("ValidateExternalMetadata", oldValue, this._validateExternalMetadata);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ValidateExternalMetadata"));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same setter pattern as LocaleId.
        /// </summary>
        [AstXNameBinding("version", PropertyRole.Optional, SchemaType.Attribute, false)]
        public int Version {
            get {
                return this._version;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    this._countSetVersion = (this._countSetVersion + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((this._version != value)) {
                            this._isVersionExplicitlySet = true;
                        }
                        this._version = value;
                    }
                    else {
                        if ((this._version != value)) {
                            int oldValue = this._version;
                            this._version = value;
                            this._isVersionExplicitlySet = true;
                            this.VulcanOnPropertyChanged("Version", oldValue, this._version);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Version"));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same setter pattern as LocaleId.
        /// </summary>
        [AstXNameBinding("pipelineVersion", PropertyRole.Optional, SchemaType.Attribute, false)]
        public int PipelineVersion {
            get {
                return this._pipelineVersion;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    this._countSetPipelineVersion = (this._countSetPipelineVersion + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((this._pipelineVersion != value)) {
                            this._isPipelineVersionExplicitlySet = true;
                        }
                        this._pipelineVersion = value;
                    }
                    else {
                        if ((this._pipelineVersion != value)) {
                            int oldValue = this._pipelineVersion;
                            this._pipelineVersion = value;
                            this._isPipelineVersionExplicitlySet = true;
                            this.VulcanOnPropertyChanged("PipelineVersion", oldValue, this._pipelineVersion);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("PipelineVersion"));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same setter pattern for a string; null to null is not a change.
        /// </summary>
        [AstXNameBinding("contactInfo", PropertyRole.Optional, SchemaType.Attribute, false)]
        public string ContactInfo {
            get {
                return this._contactInfo;
            }
            set {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)) {
                    this._countSetContactInfo = (this._countSetContactInfo + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((this._contactInfo != value)) {
                            this._isContactInfoExplicitlySet = true;
                        }
                        this._contactInfo = value;
                    }
                    else {
                        if ((this._contactInfo != value)) {
                            string oldValue = this._contactInfo;
                            this._contactInfo = value;
                            this._isContactInfoExplicitlySet = true;
                            this.VulcanOnPropertyChanged("ContactInfo", oldValue, this._contactInfo);
                            if ((this.PropertyChangeNotificationTarget != null)) {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ContactInfo"));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The binding marks these as element collections. Items are parsed from an &lt;inputs&gt;
        /// wrapper in ParseChild and written back inside one in GetBimlChildFragment.
        /// </summary>
        [AstXNameBinding("input", PropertyRole.Optional, SchemaType.Element, true)]
        public VulcanCollection<Input> inputs {
            get {
                return this._inputs;
            }
        }
        
        [AstXNameBinding("connection", PropertyRole.Optional, SchemaType.Element, true)]
        public VulcanCollection<Connection> connections {
            get {
                return this._connections;
            }
        }
        
        [AstXNameBinding("output", PropertyRole.Optional, SchemaType.Element, true)]
        public VulcanCollection<Output> outputs {
            get {
                return this._outputs;
            }
        }
        
        /// <summary>
        /// Looks up a property value by its C# property name (note the lower-case collection names)
        /// and hands any other name to the base type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            if ((propertyName == "ComponentClassId")) {
                return this.ComponentClassId;
            }
            if ((propertyName == "LocaleId")) {
                return this.LocaleId;
            }
            if ((propertyName == "UsesDispositions")) {
                return this.UsesDispositions;
            }
            if ((propertyName == "ValidateExternalMetadata")) {
                return this.ValidateExternalMetadata;
            }
            if ((propertyName == "Version")) {
                return this.Version;
            }
            if ((propertyName == "PipelineVersion")) {
                return this.PipelineVersion;
            }
            if ((propertyName == "ContactInfo")) {
                return this.ContactInfo;
            }
            if ((propertyName == "inputs")) {
                return this.inputs;
            }
            if ((propertyName == "connections")) {
                return this.connections;
            }
            if ((propertyName == "outputs")) {
                return this.outputs;
            }
            // Names not listed here, including XML attribute names such as "componentClassID", are
            // resolved by PipelinePropertyProvider.
            return base.GetPropertyValue(propertyName);
        }
        
        /// <summary>
        /// Routes a collection change to the handler for the named collection. The base
        /// implementation is called for every name afterwards, including names handled here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e) {
            if ((propertyName == "inputs")) {
                this._inputs_CollectionChanged(sender, e);
            }
            if ((propertyName == "connections")) {
                this._connections_CollectionChanged(sender, e);
            }
            if ((propertyName == "outputs")) {
                this._outputs_CollectionChanged(sender, e);
            }
            // Runs after the local handler, so symbols are already defined or undefined when the
            // base sees the change.
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        
        /// <summary>
        /// Keeps the symbol table in step with the inputs collection. Removed or replaced items are
        /// undefined, and added or replacement items are tagged as belonging to "inputs" and then
        /// defined. Finally the change is raised locally and passed on.
        /// </summary>
        private void _inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Replace takes part in both branches: old items are undefined before new ones are
            // defined, so a replacement that reuses a symbol name is not defined twice.
            if (((e.Action == NotifyCollectionChangedAction.Remove) 
                        || (e.Action == NotifyCollectionChangedAction.Replace))) {
                foreach (IReferenceableItem item in e.OldItems) {
                    item.Undefine();
                }
            }
            // A Reset action fits neither branch: no symbols are touched, and only the
            // notification below is sent.
            if (((e.Action == NotifyCollectionChangedAction.Add) 
                        || (e.Action == NotifyCollectionChangedAction.Replace))) {
                // The mapping's PropertyName is set before DefineSymbol, so the item already knows
                // which collection it belongs to when it is defined.
                foreach (IReferenceableItem item in e.NewItems) {
                    ((IXObjectMappingProvider)(item)).XmlMapping.PropertyName = "inputs";
                    item.DefineSymbol();
                }
            }
            // The local event is raised before the external target is told, and it is raised for
            // every action type.
            this.VulcanOnCollectionPropertyChanged("inputs", e);
            if ((this.PropertyChangeNotificationTarget != null)) {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "inputs", e);
            }
        }
        
        /// <summary>
        /// Same pattern as _inputs_CollectionChanged, applied to connections under the property
        /// name "connections".
        /// </summary>
        private void _connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (((e.Action == NotifyCollectionChangedAction.Remove) 
                        || (e.Action == NotifyCollectionChangedAction.Replace))) {
                foreach (IReferenceableItem item in e.OldItems) {
                    item.Undefine();
                }
            }
            if (((e.Action == NotifyCollectionChangedAction.Add) 
                        || (e.Action == NotifyCollectionChangedAction.Replace))) {
                foreach (IReferenceableItem item in e.NewItems) {
                    ((IXObjectMappingProvider)(item)).XmlMapping.PropertyName = "connections";
                    item.DefineSymbol();
                }
            }
            this.VulcanOnCollectionPropertyChanged("connections", e);
            if ((this.PropertyChangeNotificationTarget != null)) {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "connections", e);
            }
        }
        
        /// <summary>
        /// Same pattern as _inputs_CollectionChanged, applied to outputs under the property name
        /// "outputs".
        /// </summary>
        private void _outputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (((e.Action == NotifyCollectionChangedAction.Remove) 
                        || (e.Action == NotifyCollectionChangedAction.Replace))) {
                foreach (IReferenceableItem item in e.OldItems) {
                    item.Undefine();
                }
            }
            if (((e.Action == NotifyCollectionChangedAction.Add) 
                        || (e.Action == NotifyCollectionChangedAction.Replace))) {
                foreach (IReferenceableItem item in e.NewItems) {
                    ((IXObjectMappingProvider)(item)).XmlMapping.PropertyName = "outputs";
                    item.DefineSymbol();
                }
            }
            this.VulcanOnCollectionPropertyChanged("outputs", e);
            if ((this.PropertyChangeNotificationTarget != null)) {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "outputs", e);
            }
        }
        
        /// <summary>
        /// Copying is not supported for this node. Use the Duplicate overloads, which build a new
        /// tree through a mapping.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
            throw new NotImplementedException("The parent language is not interactive and consequently does not suppor" +
                    "t object copying.");
        }
        
        /// <summary>
        /// Merging always throws. Nothing in this type merges one node into another.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) {
            throw new NotImplementedException("The parent language is not interactive and consequently does not suppor" +
                    "t object merging.");
        }
        
        /// <summary>
        /// Incremental XML emission always throws. Whole-element output goes through
        /// GetBimlFragment.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action) {
            throw new NotImplementedException("The parent language is not interactive and consequently does not suppor" +
                    "t incremental XML emission.");
        }
        
        /// <summary>
        /// Per-property emission always throws as well; GetBimlAttributeFragment and
        /// GetBimlChildFragment emit everything at once.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index) {
            throw new NotImplementedException("The parent language is not interactive and consequently does not suppor" +
                    "t incremental XML emission.");
        }
        
        /// <summary>
        /// Creates the three collections and ties each to this node and its property name. Both
        /// constructors run this first, because nearly every other member reads these fields
        /// without a null check.
        /// </summary>
        private void InitializeAstNode() {
            this._inputs = new VulcanCollection<Input>();
            this._inputs.ParentItem = this;
            this._inputs.PropertyName = "inputs";
            this._connections = new VulcanCollection<Connection>();
            this._connections.ParentItem = this;
            this._connections.PropertyName = "connections";
            this._outputs = new VulcanCollection<Output>();
            this._outputs.ParentItem = this;
            this._outputs.PropertyName = "outputs";
        }
        
        /// <summary>
        /// Hidden from designers. Only a change of value raises events.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsInBrokenLiveBimlScript {
            get {
                return this._isInBrokenLiveBimlScript;
            }
            set {
                if ((this._isInBrokenLiveBimlScript != value)) {
                    bool oldValue = this._isInBrokenLiveBimlScript;
                    this._isInBrokenLiveBimlScript = value;
                    this.VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", oldValue, this._isInBrokenLiveBimlScript);
                    if ((this.PropertyChangeNotificationTarget != null)) {
                        // The external target is notified under the name "TemplateIcon16", not
                        // under this property's own name.
                        this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TemplateIcon16"));
                    }
                }
            }
        }
        
        /// <summary>
        /// Base validation runs first, then the one local rule: ComponentClassId must have been
        /// assigned at least once.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter) {
            base.Validate(validationReporter);
            // The check uses the assignment counter, not the value, so ComponentClassId explicitly
            // set to null or an empty string passes. A parsed componentClassID attribute always
            // counts, because ParseAttribute assigns it without conversion.
            if ((this._countSetComponentClassId < 1)) {
                validationReporter.Report(this, "ComponentClassId", Severity.Error, ValidationCode.RequiredAttributePropertyNotSet, "Required property \'ComponentClassId\' was not supplied for \'" + this.ItemLabel + "\'.", "Supply a value for \'ComponentClassId\'.");
            }
        }
        
        /// <summary>
        /// Returns a new collection: the base's nodes first, then every input, connection and
        /// output in collection order. Only direct children are added; their own descendants are
        /// not expanded here.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes() {
            VulcanCollection<IFrameworkItem> aggregateItems = new VulcanCollection<IFrameworkItem>();
            // The base's nodes come first, so callers that index into the result see inherited
            // nodes before this type's children.
            aggregateItems.AddRange(base.DefinedAstNodes());
            if ((this._inputs != null)) {
                foreach (Input item in this._inputs) {
                    aggregateItems.Add(item);
                }
            }
            if ((this._connections != null)) {
                foreach (Connection item in this._connections) {
                    aggregateItems.Add(item);
                }
            }
            if ((this._outputs != null)) {
                foreach (Output item in this._outputs) {
                    aggregateItems.Add(item);
                }
            }
            return aggregateItems;
        }
        
        /// <summary>
        /// The element is named "component" when it sits in a "components" collection or has no
        /// mapping property; otherwise the base chooses the name.
        /// </summary>
        public override string GetSchemaLocalName() {
            if (((this.XmlMapping.PropertyName == "components") 
                        || (this.XmlMapping.PropertyName == null))) {
                return "component";
            }
            return base.GetSchemaLocalName();
        }
        
        /// <summary>
        /// A single boundary, this node's own ScopeBoundary, limits name binding to this component.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
            return new List<IScopeBoundary>() {
                        this.ScopeBoundary};
        }
        
        /// <summary>
        /// The Duplicate overloads without a mapping or a parent fill in the current parent and a
        /// fresh empty mapping, so all of them end in the four-argument overload.
        /// </summary>
        public override IFrameworkItem Duplicate() {
            return this.Duplicate(this.ParentItem);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }
        
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem) {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        
        /// <summary>
        /// A two-phase copy. The symbol table first fills duplicateMapping so every source node has
        /// a counterpart; DuplicateInto then copies values and child links into those counterparts.
        /// The same mapping lets cross-references inside the subtree point at the copies.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // This must come first: the lookups of this and of every child below use the
            // Dictionary indexer, which throws KeyNotFoundException for a node with no entry.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Passing the shared mapping down ensures each child resolves to the same counterpart
            // wherever it is looked up.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        
        /// <summary>
        /// Copies this node's values into a counterpart that already exists. The base part is
        /// copied first, then the type is checked; any Component or derived type is accepted as the
        /// target.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The check comes after the base copy, so on a wrong type the base properties may
            // already have been written before the exception.
            if (((targetItem == null) 
                        || typeof(Component).IsAssignableFrom(targetItem.GetType()) == false)) {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            Component typedTargetItem = ((Component)(targetItem));
            // Values are copied through the public setters. The target's set counters go up, so a
            // copy passes Validate whenever the source's ComponentClassId value is carried over,
            // and change notifications fire on the target.
            typedTargetItem.ComponentClassId = this.ComponentClassId;
            typedTargetItem.LocaleId = this.LocaleId;
            typedTargetItem.UsesDispositions = this.UsesDispositions;
            typedTargetItem.ValidateExternalMetadata = this.ValidateExternalMetadata;
            typedTargetItem.Version = this.Version;
            typedTargetItem.PipelineVersion = this.PipelineVersion;
            typedTargetItem.ContactInfo = this.ContactInfo;
            // Each counterpart child is added to the target collection before its own
            // DuplicateInto runs, so it is attached to the target while its contents are copied. A
            // missing mapping entry throws here.
            foreach (Input originalInput in this.inputs) {
                IFrameworkItem duplicatedInput = duplicateMapping[originalInput];
                // The cast needs the mapping to hold an Input for each source Input; a different
                // type throws InvalidCastException.
                typedTargetItem.inputs.Add(((Input)(duplicatedInput)));
                originalInput.DuplicateInto(duplicatedInput, duplicateMapping);
            }
            foreach (Connection originalConnection in this.connections) {
                IFrameworkItem duplicatedConnection = duplicateMapping[originalConnection];
                typedTargetItem.connections.Add(((Connection)(duplicatedConnection)));
                originalConnection.DuplicateInto(duplicatedConnection, duplicateMapping);
            }
            foreach (Output originalOutput in this.outputs) {
                IFrameworkItem duplicatedOutput = duplicateMapping[originalOutput];
                typedTargetItem.outputs.Add(((Output)(duplicatedOutput)));
                originalOutput.DuplicateInto(duplicatedOutput, duplicateMapping);
            }
        }
        
        /// <summary>
        /// Builds an empty shell of the same type with only its XML placement copied. The
        /// constructor it calls always fills the Ssis2016 defaults.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // No attribute values or children are copied here; DuplicateInto fills them later
            // through the mapping.
            Component newItem = new Component(parentItem);
            newItem.XmlMapping.PropertyName = this.XmlMapping.PropertyName;
            newItem.XmlMapping.XmlElementName = this.XmlMapping.XmlElementName;
            return newItem;
        }
        
        /// <summary>
        /// Maps an XML parse path to reflection info. A single segment names one of this type's own
        /// properties, using the attribute or collection name; "collection/item" names the item
        /// type; "collection/item/rest" hands "rest" to the item type. Example:
        /// "outputs/output/name" becomes Output.GetReflectionInfoFromXmlParsePath("name").
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // An ordinal search for the first slash; a null input throws here.
            int slashIndex = input.IndexOf("/", StringComparison.Ordinal);
            if ((slashIndex < 0)) {
                if ((input == "componentClassID")) {
                    return typeof(Component).GetProperty("ComponentClassId");
                }
                if ((input == "localeId")) {
                    return typeof(Component).GetProperty("LocaleId");
                }
                if ((input == "usesDispositions")) {
                    return typeof(Component).GetProperty("UsesDispositions");
                }
                if ((input == "validateExternalMetadata")) {
                    return typeof(Component).GetProperty("ValidateExternalMetadata");
                }
                if ((input == "version")) {
                    return typeof(Component).GetProperty("Version");
                }
                if ((input == "pipelineVersion")) {
                    return typeof(Component).GetProperty("PipelineVersion");
                }
                if ((input == "contactInfo")) {
                    return typeof(Component).GetProperty("ContactInfo");
                }
                if ((input == "inputs")) {
                    return typeof(Component).GetProperty("inputs");
                }
                if ((input == "connections")) {
                    return typeof(Component).GetProperty("connections");
                }
                if ((input == "outputs")) {
                    return typeof(Component).GetProperty("outputs");
                }
            }
            else {
                // Splits at the first slash only. Example: "inputs/input/x" gives xmlElement
                // "inputs" and xmlElementPath "input/x".
                string xmlElement = input.Substring(0, slashIndex);
                string xmlElementPath = input.Substring((slashIndex + 1));
                // A wrapper name followed by an item name other than the expected one does not
                // match here and falls through to the later checks and then to the base.
                if ((xmlElement == "inputs")) {
                    int childSlashIndex = xmlElementPath.IndexOf("/", StringComparison.Ordinal);
                    if ((childSlashIndex < 0)) {
                        if ((xmlElementPath == "input")) {
                            return typeof(Input);
                        }
                    }
                    else {
                        xmlElement = xmlElementPath.Substring(0, childSlashIndex);
                        xmlElementPath = xmlElementPath.Substring((childSlashIndex + 1));
                        if ((xmlElement == "input")) {
                            return Input.GetReflectionInfoFromXmlParsePath(xmlElementPath);
                        }
                    }
                }
                if ((xmlElement == "connections")) {
                    int childSlashIndex = xmlElementPath.IndexOf("/", StringComparison.Ordinal);
                    if ((childSlashIndex < 0)) {
                        if ((xmlElementPath == "connection")) {
                            return typeof(Connection);
                        }
                    }
                    else {
                        xmlElement = xmlElementPath.Substring(0, childSlashIndex);
                        xmlElementPath = xmlElementPath.Substring((childSlashIndex + 1));
                        if ((xmlElement == "connection")) {
                            return Connection.GetReflectionInfoFromXmlParsePath(xmlElementPath);
                        }
                    }
                }
                if ((xmlElement == "outputs")) {
                    int childSlashIndex = xmlElementPath.IndexOf("/", StringComparison.Ordinal);
                    if ((childSlashIndex < 0)) {
                        if ((xmlElementPath == "output")) {
                            return typeof(Output);
                        }
                    }
                    else {
                        xmlElement = xmlElementPath.Substring(0, childSlashIndex);
                        xmlElementPath = xmlElementPath.Substring((childSlashIndex + 1));
                        if ((xmlElement == "output")) {
                            return Output.GetReflectionInfoFromXmlParsePath(xmlElementPath);
                        }
                    }
                }
            }
            // Paths that none of the checks above match go to the base type's lookup, for example
            // an attribute name inherited from PipelinePropertyProvider.
            return PipelinePropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }
        
        /// <summary>
        /// The only parent property listed is Pipeline.components, which matches
        /// GetSchemaLocalName's special case for "components".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties() {
            return new List<PropertyInfo>() {
                        typeof(Pipeline).GetProperty("components")};
        }
        
        /// <summary>
        /// Returns a value indicating whether the current AST node has the same property values as the specified object.
        /// </summary>
        public override bool StructureEquals(object value) {
            // A non-Component argument, including null, is never equal. A derived type passes the
            // cast and is compared on the Component members and the base members.
            Component typedValue = (value as Component);
            if ((typedValue != null)) {
                return this.StructureEquals(typedValue);
            }
            return false;
        }
        
        /// <summary>
        /// Returns a value indicating whether the current AST node has the same property values as the specified object.
        /// </summary>
        private bool StructureEquals(Component value) {
            // Inherited properties are compared first, and any difference ends the comparison.
            if ((base.StructureEquals(value) == false)) {
                return false;
            }
            // Strings are compared with ordinal inequality, so a null and an empty
            // ComponentClassId or ContactInfo count as different.
            if ((this.ComponentClassId != value.ComponentClassId)) {
                return false;
            }
            if ((this.LocaleId != value.LocaleId)) {
                return false;
            }
            if ((this.UsesDispositions != value.UsesDispositions)) {
                return false;
            }
            if ((this.ValidateExternalMetadata != value.ValidateExternalMetadata)) {
                return false;
            }
            if ((this.Version != value.Version)) {
                return false;
            }
            if ((this.PipelineVersion != value.PipelineVersion)) {
                return false;
            }
            if ((this.ContactInfo != value.ContactInfo)) {
                return false;
            }
            // Collections are compared in order: counts first, then element by element, so the
            // same items in a different order are unequal.
            if ((this.inputs.Count != value.inputs.Count)) {
                return false;
            }
            for (int inputsIndex = 0; (inputsIndex < this.inputs.Count); inputsIndex = (inputsIndex + 1)) {
                // A pair passes if both slots hold the same object, or if this side is non-null
                // and structurally equal. A null on this side facing a non-null on the other
                // fails.
                if (((ReferenceEquals(this.inputs[inputsIndex], value.inputs[inputsIndex]) == false) 
                            && ((this.inputs[inputsIndex] == null) 
                            || (this.inputs[inputsIndex].StructureEquals(value.inputs[inputsIndex]) == false)))) {
                    return false;
                }
            }
            if ((this.connections.Count != value.connections.Count)) {
                return false;
            }
            for (int connectionsIndex = 0; (connectionsIndex < this.connections.Count); connectionsIndex = (connectionsIndex + 1)) {
                if (((ReferenceEquals(this.connections[connectionsIndex], value.connections[connectionsIndex]) == false) 
                            && ((this.connections[connectionsIndex] == null) 
                            || (this.connections[connectionsIndex].StructureEquals(value.connections[connectionsIndex]) == false)))) {
                    return false;
                }
            }
            if ((this.outputs.Count != value.outputs.Count)) {
                return false;
            }
            for (int outputsIndex = 0; (outputsIndex < this.outputs.Count); outputsIndex = (outputsIndex + 1)) {
                if (((ReferenceEquals(this.outputs[outputsIndex], value.outputs[outputsIndex]) == false) 
                            && ((this.outputs[outputsIndex] == null) 
                            || (this.outputs[outputsIndex].StructureEquals(value.outputs[outputsIndex]) == false)))) {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// The static name shadows the base type's static and is what the instance FriendlyTypeName
        /// returns.
        /// </summary>
        public static new string FriendlyTypeNameStatic {
            get {
                return "Component";
            }
        }
        
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return FriendlyTypeNameStatic;
            }
        }
        
        /// <summary>
        /// Gathers reference tuples from the base and from every input, connection and output in
        /// that order, recursing through each child's own implementation.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors() {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> referencedItems = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            referencedItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (Input item in this.inputs) {
                referencedItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (Connection item in this.connections) {
                referencedItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (Output item in this.outputs) {
                referencedItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            return referencedItems;
        }
        
        /// <summary>
        /// Each known attribute is assigned and then annotated with this node and its property
        /// name, so later lookups can map the XML attribute back to the property. Unknown
        /// attributes go to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context) {
            if ((attribute.Name == "componentClassID")) {
                // String attributes are assigned as-is, so this always counts as an assignment for
                // Validate, even when the value is empty.
                this.ComponentClassId = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ComponentClassId");
                return;
            }
            if ((attribute.Name == "contactInfo")) {
                this.ContactInfo = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ContactInfo");
                return;
            }
            // Numeric attributes go through int.TryParse. On failure the property and its set
            // counter stay unchanged, and the attribute is still annotated with no error reported
            // here. Example: localeId="abc" leaves LocaleId at its current value.
            if ((attribute.Name == "localeId")) {
                int tempValue;
                // int.TryParse with no format arguments uses the current culture and integer
                // number styles.
                if (int.TryParse(attribute.Value, out tempValue)) {
                    this.LocaleId = tempValue;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("LocaleId");
                return;
            }
            if ((attribute.Name == "pipelineVersion")) {
                int tempValue;
                if (int.TryParse(attribute.Value, out tempValue)) {
                    this.PipelineVersion = tempValue;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("PipelineVersion");
                return;
            }
            // bool.TryParse accepts "true" or "false" in any case and nothing else, so a value
            // such as "1" leaves UsesDispositions unchanged.
            if ((attribute.Name == "usesDispositions")) {
                bool tempValue;
                if (bool.TryParse(attribute.Value, out tempValue)) {
                    this.UsesDispositions = tempValue;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("UsesDispositions");
                return;
            }
            if ((attribute.Name == "validateExternalMetadata")) {
                this.ValidateExternalMetadata = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ValidateExternalMetadata");
                return;
            }
            if ((attribute.Name == "version")) {
                int tempValue;
                if (int.TryParse(attribute.Value, out tempValue)) {
                    this.Version = tempValue;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Version");
                return;
            }
            base.ParseAttribute(attribute, context);
        }
        
        /// <summary>
        /// Each of the three wrapper elements holds item elements in the default namespace. A new
        /// item is created for each match, tied to the current file, numbered by position, parsed
        /// in its own sub-context and added. Other children go to the base.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context) {
            if ((child.Name == XName.Get("connections", context.LanguageSettings.DefaultXmlNamespace))) {
                int connectionsIndex = 0;
                // Grandchildren with other names are skipped silently and do not advance the
                // index.
                foreach (XElement grandChild in child.Elements()) {
                    if ((grandChild.Name == XName.Get("connection", context.LanguageSettings.DefaultXmlNamespace))) {
                        Connection newItem = new Connection(this);
                        newItem.BimlFile = context.BimlFile;
                        // The index counts only matching items, so it equals each item's position
                        // in the collection it is added to.
                        newItem.XmlMapping.Index = connectionsIndex++;
                        newItem.XmlMapping.PropertyName = "connections";
                        newItem.XmlMapping.FlowFile = context.BimlFile;
                        newItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext newContext = context.CreateSubContext(grandChild, newItem);
                        // The item is parsed before it is added, so it already holds its parsed
                        // values when it joins the collection.
                        newItem.ParseInto(newContext);
                        this.connections.Add(newItem);
                    }
                }
            }
            else {
                if ((child.Name == XName.Get("inputs", context.LanguageSettings.DefaultXmlNamespace))) {
                    int inputsIndex = 0;
                    foreach (XElement grandChild in child.Elements()) {
                        if ((grandChild.Name == XName.Get("input", context.LanguageSettings.DefaultXmlNamespace))) {
                            Input newItem = new Input(this);
                            newItem.BimlFile = context.BimlFile;
                            newItem.XmlMapping.Index = inputsIndex++;
                            newItem.XmlMapping.PropertyName = "inputs";
                            newItem.XmlMapping.FlowFile = context.BimlFile;
                            newItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                            ParserContext newContext = context.CreateSubContext(grandChild, newItem);
                            newItem.ParseInto(newContext);
                            this.inputs.Add(newItem);
                        }
                    }
                }
                else {
                    if ((child.Name == XName.Get("outputs", context.LanguageSettings.DefaultXmlNamespace))) {
                        int outputsIndex = 0;
                        foreach (XElement grandChild in child.Elements()) {
                            if ((grandChild.Name == XName.Get("output", context.LanguageSettings.DefaultXmlNamespace))) {
                                Output newItem = new Output(this);
                                newItem.BimlFile = context.BimlFile;
                                newItem.XmlMapping.Index = outputsIndex++;
                                newItem.XmlMapping.PropertyName = "outputs";
                                newItem.XmlMapping.FlowFile = context.BimlFile;
                                newItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                                ParserContext newContext = context.CreateSubContext(grandChild, newItem);
                                newItem.ParseInto(newContext);
                                this.outputs.Add(newItem);
                            }
                        }
                    }
                    else {
                        base.ParseChild(child, context);
                    }
                }
            }
        }
        
        /// <summary>
        /// These static defaults are separate from the per-instance DefaultValues table used for
        /// emission: LocaleIdDefaultValue is 0 while the table holds "-1", and the string
        /// properties default to null here.
        /// </summary>
        public static string ComponentClassIdDefaultValue {
            get {
                return null;
            }
        }
        
        /// <summary>
        /// Returned as a boxed int by GetDefaultValue.
        /// </summary>
        public static int LocaleIdDefaultValue {
            get {
                return 0;
            }
        }
        
        public static bool UsesDispositionsDefaultValue {
            get {
                return false;
            }
        }
        
        public static string ValidateExternalMetadataDefaultValue {
            get {
                return null;
            }
        }
        
        public static int VersionDefaultValue {
            get {
                return 0;
            }
        }
        
        public static int PipelineVersionDefaultValue {
            get {
                return 0;
            }
        }
        
        public static string ContactInfoDefaultValue {
            get {
                return null;
            }
        }
        
        /// <summary>
        /// Returns the static default for a C# property name and falls back to
        /// PipelinePropertyProvider for any other name.
        /// </summary>
        public static object GetDefaultValue(string propertyName) {
            if ((propertyName == "ComponentClassId")) {
                return ComponentClassIdDefaultValue;
            }
            if ((propertyName == "LocaleId")) {
                return LocaleIdDefaultValue;
            }
            if ((propertyName == "UsesDispositions")) {
                return UsesDispositionsDefaultValue;
            }
            if ((propertyName == "ValidateExternalMetadata")) {
                return ValidateExternalMetadataDefaultValue;
            }
            if ((propertyName == "Version")) {
                return VersionDefaultValue;
            }
            if ((propertyName == "PipelineVersion")) {
                return PipelineVersionDefaultValue;
            }
            if ((propertyName == "ContactInfo")) {
                return ContactInfoDefaultValue;
            }
            return PipelinePropertyProvider.GetDefaultValue(propertyName);
        }
        
        /// <summary>
        /// A direct cast. Value-type defaults must be read with their exact type (int for LocaleId,
        /// not long), or the unboxing throws InvalidCastException.
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName) {
            return ((T)(GetDefaultValue(propertyName)));
        }
        
        /// <summary>
        /// Writes this node as one element: opening tag and attributes, an optional default
        /// namespace, then either a self-closing end or the children at one deeper indent followed
        /// by a closing tag.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace) {
            // Computed once and reused for the closing tag, so both tags always carry the same
            // name.
            string elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            this.GetBimlAttributeFragment(builder);
            // Only the outermost call asks for the namespace; child fragments are written with
            // false so they inherit it.
            if (includeDefaultNamespace) {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }
            // The self-closing form relies on HasAnyBimlChildNodes agreeing with what
            // GetBimlChildFragment would write.
            if ((this.HasAnyBimlChildNodes() == false)) {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            this.GetBimlChildFragment(builder, (indentCount + 1));
            builder.AppendLine(indentCount, "</{0}>", elementName);
        }
        
        /// <summary>
        /// Base attributes come first. componentClassID is then always written, with null as an
        /// empty string. Each other attribute is written only when DefaultValues is null or empty,
        /// lacks its key, or differs from the stored default while also being non-zero, true or
        /// non-null.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) {
            base.GetBimlAttributeFragment(builder);
            // Unlike the optional attributes, this one has no default check, so every output
            // element carries it.
            builder.Append(" componentClassID=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((this.ComponentClassId == null) ? string.Empty : this.ComponentClassId.ToString()));
            {
                string defaultValueString;
                // Example with the Ssis2016 table, where the default is "-1": LocaleId 5 is
                // written; -1 matches the default; 0 differs from "-1" but is left out by the
                // non-zero test.
                if (((this.DefaultValues == null) 
                            || ((this.DefaultValues.Count == 0) 
                            || ((this.DefaultValues.TryGetValue("LocaleId", out defaultValueString) == false) 
                            || ((defaultValueString != this.LocaleId.ToString()) 
                            && (this.LocaleId != 0)))))) {
                    builder.Append(" localeId=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(this.LocaleId.ToString(CultureInfo.InvariantCulture)));
                }
            }
            {
                string defaultValueString;
                // The value is written only when it is true and differs from the stored default
                // string. A false value is never written once the table holds this key.
                if (((this.DefaultValues == null) 
                            || ((this.DefaultValues.Count == 0) 
                            || ((this.DefaultValues.TryGetValue("UsesDispositions", out defaultValueString) == false) 
                            || ((defaultValueString != this.UsesDispositions.ToString()) 
                            && this.UsesDispositions))))) {
                    builder.Append(" usesDispositions=\"{0}\"", this.UsesDispositions.ToString().ToLowerInvariant());
                }
            }
            {
                string defaultValueString;
                // This one is compared directly as a string against the ConvertValue default and
                // written only when it differs and is non-null.
                if (((this.DefaultValues == null) 
                            || ((this.DefaultValues.Count == 0) 
                            || ((this.DefaultValues.TryGetValue("ValidateExternalMetadata", out defaultValueString) == false) 
                            || ((defaultValueString != this.ValidateExternalMetadata) 
                            && (this.ValidateExternalMetadata != null)))))) {
                    builder.Append(" validateExternalMetadata=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((this.ValidateExternalMetadata == null) ? string.Empty : this.ValidateExternalMetadata.ToString()));
                }
            }
            {
                string defaultValueString;
                // Same rule as LocaleId against the default "0": a Version of 0 is never written
                // once the key is present, and other values are written in invariant culture.
                if (((this.DefaultValues == null) 
                            || ((this.DefaultValues.Count == 0) 
                            || ((this.DefaultValues.TryGetValue("Version", out defaultValueString) == false) 
                            || ((defaultValueString != this.Version.ToString()) 
                            && (this.Version != 0)))))) {
                    builder.Append(" version=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(this.Version.ToString(CultureInfo.InvariantCulture)));
                }
            }
            {
                string defaultValueString;
                // PipelineVersion follows the same rule as Version.
                if (((this.DefaultValues == null) 
                            || ((this.DefaultValues.Count == 0) 
                            || ((this.DefaultValues.TryGetValue("PipelineVersion", out defaultValueString) == false) 
                            || ((defaultValueString != this.PipelineVersion.ToString()) 
                            && (this.PipelineVersion != 0)))))) {
                    builder.Append(" pipelineVersion=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(this.PipelineVersion.ToString(CultureInfo.InvariantCulture)));
                }
            }
            {
                string defaultValueString;
                // The ContactInfo default is an empty string, so both an empty and a null
                // ContactInfo are left out.
                if (((this.DefaultValues == null) 
                            || ((this.DefaultValues.Count == 0) 
                            || ((this.DefaultValues.TryGetValue("ContactInfo", out defaultValueString) == false) 
                            || ((defaultValueString != this.ContactInfo) 
                            && (this.ContactInfo != null)))))) {
                    builder.Append(" contactInfo=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((this.ContactInfo == null) ? string.Empty : this.ContactInfo.ToString()));
                }
            }
        }
        
        /// <summary>
        /// Base children first, then each non-empty collection inside its own wrapper element, with
        /// items one level deeper. Empty collections write nothing. The result is true if the base
        /// or any collection wrote something.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) {
            bool result = base.GetBimlChildFragment(builder, indentCount);
            // The output order is inputs, connections, outputs. ParseChild accepts the wrappers in
            // any order, so re-emitted XML may reorder them.
            if ((this.inputs.Count > 0)) {
                result = true;
                builder.AppendLine(indentCount, "<inputs>");
                foreach (Input item in this.inputs) {
                    item.GetBimlFragment(builder, (indentCount + 1), false);
                }
                builder.AppendLine(indentCount, "</inputs>");
            }
            if ((this.connections.Count > 0)) {
                result = true;
                builder.AppendLine(indentCount, "<connections>");
                foreach (Connection item in this.connections) {
                    item.GetBimlFragment(builder, (indentCount + 1), false);
                }
                builder.AppendLine(indentCount, "</connections>");
            }
            if ((this.outputs.Count > 0)) {
                result = true;
                builder.AppendLine(indentCount, "<outputs>");
                foreach (Output item in this.outputs) {
                    item.GetBimlFragment(builder, (indentCount + 1), false);
                }
                builder.AppendLine(indentCount, "</outputs>");
            }
            // GetBimlFragment ignores this return value and relies on HasAnyBimlChildNodes
            // instead.
            return result;
        }
        
        /// <summary>
        /// Must match GetBimlChildFragment exactly. If a child kind were written there but not
        /// counted here, the element would be written self-closing and its children would be lost.
        /// </summary>
        protected override bool HasAnyBimlChildNodes() {
            if (((this.inputs.Count > 0) 
                        || ((this.connections.Count > 0) 
                        || ((this.outputs.Count > 0) 
                        || base.HasAnyBimlChildNodes())))) {
                return true;
            }
            return false;
        }
    }
}
