/*
 * Models an SSIS 2012 package as a node in the model tree. It extends Container2012 with five
 * child collections (connection managers, log providers, configurations, package variables and
 * package parameters) and one DesignTimeProperties string. The constructor creates the collections
 * and symbol table, applies the 2012 defaults, then registers which properties must be cloned.
 * ParseChild reads wrapper elements into those collections, and GetBimlFragment writes them back
 * out in a fixed order. Collection changes routed through NotifyCollectionPropertyChanged restamp
 * each new child's XmlMapping and relay the event. Duplication fills a source-to-copy map from the
 * SymbolTable, then DuplicateInto walks that map. Name lookups for connections and log providers
 * are delegated to static helpers on Package.
 */
#pragma warning disable 1591 // Disable "Missing XML Comment" for public members

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Trace = System.Diagnostics.Trace;


namespace Ixvatro.Biml.SsisEmitter.Model
{
    /// <summary>
	///  Package represents an SSIS package
	/// </summary>
    public partial class Package2012 : Container2012, IPackage, IFrameworkItem, INotifyPropertyChanged, IDataErrorInfo, IVulcanCollectionParent, IVulcanNotifyPropertyChanged, IPropertyChangeNotificationTarget, IRootItem, ISymbolTableProvider {
        # region Constants and Fields

        /// <summary>Underlying field of property ConnectionManagers.</summary>
        private VulcanCollection<ConnectionManager> _connectionManagers;
        /// <summary>Underlying field of property LogProviders.</summary>
        private VulcanCollection<LogProvider> _logProviders;
        /// <summary>Underlying field of property Configurations.</summary>
        private VulcanCollection<Configuration> _configurations;
        /// <summary>Underlying field of property PackageVariables.</summary>
        private VulcanCollection<PackageVariable> _packageVariables;
        /// <summary>Underlying field of property PackageParameters.</summary>
        private VulcanCollection<PackageParameter> _packageParameters;
        /// <summary>Underlying field of property DesignTimeProperties.</summary>
        private string _designTimeProperties;

        /// <summary>Supports change tracking for property DesignTimeProperties.</summary>
        private bool _isDesignTimePropertiesExplicitlySet;

        /// <summary>Supports set count tracking for property DesignTimeProperties.</summary>
        private int _countSetDesignTimeProperties;
        #endregion Constants and Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the Package class.
        /// </summary>
        /// <param name="parentItem">Framework item that associated with this component.</param>
        public Package2012(IFrameworkItem parentItem) : base(parentItem) {
            // Creates the SymbolTable and the five collections first, so the property getters
            // return non-null from here on and the default population that follows finds them
            // already in place. The base constructor has already run by this point.
            InitializeAstNode();

            // Applies the default property values for the 2012 format through the shared static
            // helper on Package, with this instance as the target.
            Package.PopulateDefaultValues(this, SsisVersion.SSIS2012);
            // Runs last, after defaults, so PackageFormatVersion is in the override list whenever
            // Clone or Duplicate is later used on this instance.
            PopulateOverrideProperties();
        }
        #endregion Constructors and Destructors

        /// <summary> Populates the overridden properties collection for all properties which should be fully cloned when cloned or duplicated using the Clone() or Duplicate() methods.</summary>
        private void PopulateOverrideProperties() {
            // Always clone or duplicate the following properties:
            PropertiesToOverride.Add("PackageFormatVersion");
        }

        /// <summary>
        /// Assigned once in InitializeAstNode with this package as its owner. Duplicate relies on
        /// it to build the map from source items to their copies.
        /// </summary>
        public SymbolTable SymbolTable { get; private set; }

        public VulcanCollection<IFrameworkItem> Items { get; private set; }

        public IBuildSettings BuildSettings { get; set; }

        
        /// <summary>
        /// Each lookup helper in this group holds no logic of its own. It forwards to the static
        /// method of the same name on Package and passes this instance as the package to search.
        /// </summary>
        public bool LogProviderExists(string name) {
            return Package.LogProviderExists(this, name);
        }

        
        public string GetLogProviderId(string name) {
            return Package.GetLogProviderId(this, name);
        }

        
        /// <summary>
        /// The Context argument is passed through unchanged to Package. This method only supplies
        /// this instance as the package.
        /// </summary>
        public bool ConnectionManagerExists(Context context, string name) {
            return Package.ConnectionManagerExists(context, this, name);
        }

        
        /// <summary>
        /// This overload takes the connection node itself rather than its name. Both overloads
        /// resolve through Package.GetConnectionManagerId.
        /// </summary>
        public string GetConnectionManagerId(Context context, AstNamedNode connectionNode) {
            return Package.GetConnectionManagerId(context, this, connectionNode);
        }

        
        /// <summary>
        /// Returns the reference id of a named connection manager, as opposed to the id returned by
        /// GetConnectionManagerId. The lookup is done by Package.
        /// </summary>
        public string GetConnectionManagerRefId(Context context, string name) {
            return Package.GetConnectionManagerRefId(context, this, name);
        }

        
        public string GetConnectionManagerId(Context context, string name) {
            return Package.GetConnectionManagerId(context, this, name);
        }

        
        /// <summary>
        /// Adds a connection type to the lookup. The type is passed to Package unchanged, so any
        /// filtering by type happens there.
        /// </summary>
        public string GetConnectionManagerId(Context context, string name, string connectionType) {
            return Package.GetConnectionManagerId(context, this, name, connectionType);
        }

        /// <summary>
        /// Computed on every read by Package.GetPackagePath and never stored. The value can
        /// therefore change whenever the state it reads changes.
        /// </summary>
        public string PackagePath {
            get {
                return Package.GetPackagePath(this);
            }
        }

        public string PackageFileName { get; set; }

        public string PackageFolder { get; set; }

        public string ProjectFileName { get; set; }

        /// <summary>
        /// Package parts are identified by their executable type string. They always get the fixed
        /// id "PackagePart"; every other package gets the shared value from Package.GetRefId. For
        /// example, a package whose ExecutableType is the package-part value reports "PackagePart"
        /// no matter what its name is.
        /// </summary>
        public override string RefId { 
            get {
                if (ExecutableType == "Microsoft.DTSPackagePart") {
                    return "PackagePart";
                }
                return Package.GetRefId;
            }
        }

        #region Properties

        /// <summary> Contains a ConnectionManagers for a given Container or Package.</summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ConnectionManager", PropertyRole.ChildCollection, SchemaType.Biml, true)]
        public VulcanCollection<ConnectionManager> ConnectionManagers {
            // Returns the same instance created in InitializeAstNode, with no setter. Callers
            // change the contents in place, and IsRootCollection depends on that reference staying
            // the same.
            get {
                return _connectionManagers;
            }
        }

        /// <summary> Contains a LogProviders for a given Container or Package.</summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}LogProvider", PropertyRole.ChildCollection, SchemaType.Biml, true)]
        public VulcanCollection<LogProvider> LogProviders {
            // Same pattern as ConnectionManagers. The instance is fixed for the package's lifetime
            // and tagged with the property name "LogProviders".
            get {
                return _logProviders;
            }
        }

        /// <summary> Contains a Configurations for a given Container or Package.</summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Configuration", PropertyRole.ChildCollection, SchemaType.Biml, true)]
        public VulcanCollection<Configuration> Configurations {
            // Fixed instance created in InitializeAstNode. ParseChild, AddRootNode and
            // DuplicateInto all add to it directly.
            get {
                return _configurations;
            }
        }

        /// <summary> Contains a PackageVariables for a given Container or Package.</summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PackageVariable", PropertyRole.ChildCollection, SchemaType.Biml, true)]
        public VulcanCollection<PackageVariable> PackageVariables {
            // Fixed instance tagged "PackageVariables". Items added here by ParseChild arrive with
            // their XmlMapping index already set.
            get {
                return _packageVariables;
            }
        }

        /// <summary> Contains a PackageParameters for a given Container or Package.</summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PackageParameter", PropertyRole.ChildCollection, SchemaType.Biml, true)]
        public VulcanCollection<PackageParameter> PackageParameters {
            // Fixed instance tagged "PackageParameters". Unlike the other four, its parsed items
            // are built with the constructor rather than a factory method.
            get {
                return _packageParameters;
            }
        }

        /// <summary> DesignTimeProperties exportable.</summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DesignTimeProperties", PropertyRole.ChildCollection, SchemaType.Biml, false)]
        public string DesignTimeProperties {
            // Plain string with no parsing. Null is the default and means nothing is emitted for
            // it.
            get {
                return _designTimeProperties;
            }
            set {
                // When the node is read-only and the global override flag is off, the write is
                // ignored with no exception. Callers cannot tell that the value was dropped.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    // Counts every accepted write, including writes that store the value already
                    // held.
                    _countSetDesignTimeProperties++;
        
                    // With the global change infrastructure disabled, the value is stored without
                    // raising any events. The explicitly-set flag is still kept up to date.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // The flag is raised only on a real change and is never cleared here.
                        // Writing "x" over "x" leaves it as it was.
                        if (_designTimeProperties != value) {
                            _isDesignTimePropertiesExplicitlySet = true;
                        }
        
                        _designTimeProperties = value; return;
                    }
        
                    // Normal path: only an ordinal change fires events. Setting the current value
                    // again does nothing beyond the counter increment above.
                    if (_designTimeProperties != value) {
                        // The old value is captured before the overwrite so the change event can
                        // carry both values. For example, going from null to "a" reports old null
                        // and new "a".
                        string oldValue = _designTimeProperties;
                        _designTimeProperties = value;
        
                        _isDesignTimePropertiesExplicitlySet = true;
                        // The framework-level notification fires before the optional target is
                        // told, so both see the new value already stored.
                        VulcanOnPropertyChanged("DesignTimeProperties", oldValue, _designTimeProperties);
        
                        // The notification target is optional. Without one, only the local
                        // VulcanOnPropertyChanged call reports the change.
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DesignTimeProperties"));
                        }
                    }
                }
            }
        }
        #endregion Properties

        #region FrameworkItem Overrides

        /// <summary>
        /// Name-based reflection substitute using exact, case-sensitive string comparison.
        /// "LogProviders" returns the live collection; "logproviders" falls through to
        /// Container2012. Any name not handled here is resolved by the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            if (propertyName == "ConnectionManagers") {
                return ConnectionManagers;
            } else if (propertyName == "LogProviders") {
                return LogProviders;
            } else if (propertyName == "Configurations") {
                return Configurations;
            } else if (propertyName == "PackageVariables") {
                return PackageVariables;
            } else if (propertyName == "PackageParameters") {
                return PackageParameters;
            } else if (propertyName == "DesignTimeProperties") {
                return DesignTimeProperties;
            }

            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Routes a collection change to the handler that matches the property name. Each test is
        /// independent, and the base class is always notified afterwards, whether or not a name
        /// matched here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e) {
            if (propertyName == "ConnectionManagers") {
                _connectionManagers_CollectionChanged(sender, e);
            }
        
            if (propertyName == "LogProviders") {
                _logProviders_CollectionChanged(sender, e);
            }
        
            if (propertyName == "Configurations") {
                _configurations_CollectionChanged(sender, e);
            }
        
            if (propertyName == "PackageVariables") {
                _packageVariables_CollectionChanged(sender, e);
            }
        
            if (propertyName == "PackageParameters") {
                _packageParameters_CollectionChanged(sender, e);
            }
        
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Only Add and Replace carry NewItems, so only those restamp items. For Remove or Reset,
        /// NewItems is null and iterating it would fail. Stamping gives every added item the
        /// collection name it now belongs to, whatever name it carried before. The framework event
        /// and the optional target are then notified in that order.
        /// </summary>
        private void _connectionManagers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
                foreach (IXObjectMappingProvider newItem in e.NewItems) {
                    // Update the Xml property for each new item in the collection to this collection's defined property name.
                    newItem.XmlMapping.PropertyName = "ConnectionManagers";
                }
            }
        
            VulcanOnCollectionPropertyChanged("ConnectionManagers", e);
        
            if (PropertyChangeNotificationTarget != null) {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ConnectionManagers", e);
            }
        }

        /// <summary>
        /// Same sequence as the connection manager handler, with "LogProviders" stamped on items
        /// that are added or replaced.
        /// </summary>
        private void _logProviders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
                foreach (IXObjectMappingProvider newItem in e.NewItems) {
                    // Update the Xml property for each new item in the collection to this collection's defined property name.
                    newItem.XmlMapping.PropertyName = "LogProviders";
                }
            }
        
            VulcanOnCollectionPropertyChanged("LogProviders", e);
        
            if (PropertyChangeNotificationTarget != null) {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "LogProviders", e);
            }
        }

        /// <summary>
        /// Same sequence, stamping "Configurations". Items moved in from another collection
        /// therefore stop reporting their old property name.
        /// </summary>
        private void _configurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
                foreach (IXObjectMappingProvider newItem in e.NewItems) {
                    // Update the Xml property for each new item in the collection to this collection's defined property name.
                    newItem.XmlMapping.PropertyName = "Configurations";
                }
            }
        
            VulcanOnCollectionPropertyChanged("Configurations", e);
        
            if (PropertyChangeNotificationTarget != null) {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Configurations", e);
            }
        }

        /// <summary>
        /// Same sequence for package variables. The stamped name must match the PropertyName given
        /// to the collection in InitializeAstNode.
        /// </summary>
        private void _packageVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
                foreach (IXObjectMappingProvider newItem in e.NewItems) {
                    // Update the Xml property for each new item in the collection to this collection's defined property name.
                    newItem.XmlMapping.PropertyName = "PackageVariables";
                }
            }
        
            VulcanOnCollectionPropertyChanged("PackageVariables", e);
        
            if (PropertyChangeNotificationTarget != null) {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PackageVariables", e);
            }
        }

        /// <summary>
        /// Same sequence for package parameters, followed by the framework event and the optional
        /// target notification.
        /// </summary>
        private void _packageParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
                foreach (IXObjectMappingProvider newItem in e.NewItems) {
                    // Update the Xml property for each new item in the collection to this collection's defined property name.
                    newItem.XmlMapping.PropertyName = "PackageParameters";
                }
            }
        
            VulcanOnCollectionPropertyChanged("PackageParameters", e);
        
            if (PropertyChangeNotificationTarget != null) {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PackageParameters", e);
            }
        }

        /// <summary>
        /// Always throws, so this model cannot be copied into an existing item. Duplicate and
        /// DuplicateInto are the supported way to copy a package.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>
        /// Always throws. No merge path exists for this type, whatever the value of
        /// mergeBoundXObjects.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Always throws. XML output is produced only as a whole through GetBimlFragment, never
        /// incrementally for each action.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action) {          
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// Always throws, for the same reason as EmitXmlForAction, whatever the property name or
        /// index.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index) {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary> Creates new child collections this instance.</summary>
        private void InitializeAstNode() {
            // Each collection records this package as its parent and the exact property name used
            // in GetPropertyValue and NotifyCollectionPropertyChanged. Renaming one of these
            // strings without the others breaks the name routing.
            SymbolTable = new SymbolTable(this);
            _connectionManagers = new VulcanCollection<ConnectionManager> { ParentItem = this, PropertyName = "ConnectionManagers" };
            _logProviders = new VulcanCollection<LogProvider> { ParentItem = this, PropertyName = "LogProviders" };
            _configurations = new VulcanCollection<Configuration> { ParentItem = this, PropertyName = "Configurations" };
            _packageVariables = new VulcanCollection<PackageVariable> { ParentItem = this, PropertyName = "PackageVariables" };
            _packageParameters = new VulcanCollection<PackageParameter> { ParentItem = this, PropertyName = "PackageParameters" };
        }

        /// <summary> Returns all IFrameworkItemss on this instance.</summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes() {
            // Builds a new collection on every call: base nodes first, then connection managers,
            // log providers, configurations, variables and parameters, in that order.
            // DesignTimeProperties is a string, not a node, so it never appears. The null checks
            // skip any collection that is absent.
            VulcanCollection<IFrameworkItem> items = new VulcanCollection<IFrameworkItem>();

            items.AddRange(base.DefinedAstNodes());

            if (_connectionManagers != null) {
                foreach (ConnectionManager child in (Collection<ConnectionManager>) _connectionManagers) {
                    items.Add(child);
                }
            }
        
            if (_logProviders != null) {
                foreach (LogProvider child in (Collection<LogProvider>) _logProviders) {
                    items.Add(child);
                }
            }
        
            if (_configurations != null) {
                foreach (Configuration child in (Collection<Configuration>) _configurations) {
                    items.Add(child);
                }
            }
        
            if (_packageVariables != null) {
                foreach (PackageVariable child in (Collection<PackageVariable>) _packageVariables) {
                    items.Add(child);
                }
            }
        
            if (_packageParameters != null) {
                foreach (PackageParameter child in (Collection<PackageParameter>) _packageParameters) {
                    items.Add(child);
                }
            }

            return items;
        }

        /// <summary> Gets the name of the schema element for this instance. </summary>
        public override string GetSchemaLocalName() {
            // A package with no parent, or one not placed in any collection, is written as the
            // top-level executable element. A package that sits inside a parent collection uses
            // the name the base class gives it.
            if ((ParentItem == null) || (XmlMapping.PropertyName == null)) {
                return "DTS:Executable";
            }

            return base.GetSchemaLocalName();
        }

        /// <summary> Returns a collection of IScopeBoundarys to which this node contributes.</summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
            // A package contributes only its own scope boundary. A new list is built on every
            // call.
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        /// <summary> Duplicates this instance.</summary>
        public override IFrameworkItem Duplicate() {
            // The copy gets the same parent as the source, and a new mapping dictionary is created
            // further down the chain.
            return Duplicate(ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // Reuses the caller's mapping, so items copied earlier in the same operation keep
            // their existing counterparts.
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary> Duplicates this instance.</summary>
        /// <param name="parentItem">Parent item to apply to the duplicated instance.</param>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem) {
            // A fresh, empty mapping means nothing from earlier duplications is reused.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The symbol table fills duplicateMapping with a new item for this package and its
            // descendants. Every later lookup by key depends on this step, and a missing entry
            // makes the dictionary indexer throw KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Copies the properties into the copy already registered for this package, so the
            // value returned below is that same object.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary> Duplicates its properties into the target instance.</summary>
        /// <param name="targetItem">Instance to accept the duplicated properites.</param>
        /// <param name="duplicateMapping">Dictionary mapping the old references to the new duplicate.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // Base properties are copied before the type is checked.
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target, or one that is neither Package2012 nor a subclass of it, raises
            // ArgumentException.
            if (targetItem == null || (!typeof(Package2012).IsAssignableFrom(targetItem.GetType()))) {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            //
            // Get the target item and cast it to the correct type
            //
            Package2012 target = (Package2012) targetItem;
            // For each child, the copy is taken from the mapping, appended to the target
            // collection, then filled by a recursive DuplicateInto. The order of children is
            // preserved, so StructureEquals between source and copy can succeed.
            foreach (ConnectionManager child in (Collection<ConnectionManager>) ConnectionManagers) {
                var targetChild = duplicateMapping[child];
                target.ConnectionManagers.Add((ConnectionManager)targetChild);
                child.DuplicateInto(targetChild, duplicateMapping);
            }
            // Same add-then-fill sequence for log providers. Each child needs an entry in
            // duplicateMapping.
            foreach (LogProvider child in (Collection<LogProvider>) LogProviders) {
                var targetChild = duplicateMapping[child];
                target.LogProviders.Add((LogProvider)targetChild);
                child.DuplicateInto(targetChild, duplicateMapping);
            }
            // Same sequence for configurations, each resolved through the shared mapping.
            foreach (Configuration child in (Collection<Configuration>) Configurations) {
                var targetChild = duplicateMapping[child];
                target.Configurations.Add((Configuration)targetChild);
                child.DuplicateInto(targetChild, duplicateMapping);
            }
            // Same sequence for package variables.
            foreach (PackageVariable child in (Collection<PackageVariable>) PackageVariables) {
                var targetChild = duplicateMapping[child];
                target.PackageVariables.Add((PackageVariable)targetChild);
                child.DuplicateInto(targetChild, duplicateMapping);
            }
            // Same sequence for package parameters, the last of the five collections.
            foreach (PackageParameter child in (Collection<PackageParameter>) PackageParameters) {
                var targetChild = duplicateMapping[child];
                target.PackageParameters.Add((PackageParameter)targetChild);
                child.DuplicateInto(targetChild, duplicateMapping);
            }

            // Goes through the public setter, so the target's read-only rule and change events
            // apply. A read-only target without the override flag silently keeps its own value.
            target.DesignTimeProperties = DesignTimeProperties;
        }

        /// <summary> Creates an empty instance of the this item.</summary>
        /// <param name="parentItem">Parent item to apply to the empty instance.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // Runs the full constructor, so the husk has empty collections and the 2012 defaults.
            // Only the two XmlMapping names are copied; DuplicateInto fills in everything else.
            Package2012 copy = new Package2012(parentItem);
            copy.XmlMapping.PropertyName = this.XmlMapping.PropertyName;
            copy.XmlMapping.XmlElementName = this.XmlMapping.XmlElementName;

            return copy;
        }

        /// <summary> Returns the reflection info from an Xml Parse Path</summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Uses an ordinal prefix test. Exactly "Biml" returns this type, any other path
            // without the "Biml/" prefix returns null, and the five-character prefix is removed
            // before matching.
            if (input.StartsWith("Biml/", StringComparison.Ordinal)) {
                input = input.Substring(5);
            } else if (input == "Biml") {
                return typeof(Package2012);
            } else {
                return null;
            }

            // A path of a single segment such as "ConnectionManagers" returns the PropertyInfo of
            // that property. A single segment matching none of the six names falls through to
            // Container2012.
            int delimiterIndex = input.IndexOf("/", StringComparison.Ordinal);
            if (delimiterIndex < 0) {
                if (input == "ConnectionManagers") {
                    return typeof(Package2012).GetProperty("ConnectionManagers");
                } else if (input == "LogProviders") {
                    return typeof(Package2012).GetProperty("LogProviders");
                } else if (input == "Configurations") {
                    return typeof(Package2012).GetProperty("Configurations");
                } else if (input == "PackageVariables") {
                    return typeof(Package2012).GetProperty("PackageVariables");
                } else if (input == "PackageParameters") {
                    return typeof(Package2012).GetProperty("PackageParameters");
                } else if (input == "DesignTimeProperties") {
                    return typeof(Package2012).GetProperty("DesignTimeProperties");
                }
            } else {
                string firstSegment = input.Substring(0, delimiterIndex);
                string rest = input.Substring(delimiterIndex + 1);
        
                if (firstSegment == "ConnectionManagers") {
                    int secondDelimiterIndex = rest.IndexOf("/", StringComparison.Ordinal);
        
                    if (secondDelimiterIndex < 0) {
                        if (rest == "{www.microsoft.com/SqlServer/Dts}ConnectionManager") {
                            return typeof(ConnectionManager);
                        }
                    } else {
                        firstSegment = rest.Substring(0, secondDelimiterIndex);
                        rest = rest.Substring(secondDelimiterIndex + 1);
        
                        if (firstSegment == "{www.microsoft.com/SqlServer/Dts}ConnectionManager") {
                            return ConnectionManager.GetReflectionInfoFromXmlParsePath(rest);
                        }
                    }
                }
                if (firstSegment == "LogProviders") {
                    int secondDelimiterIndex = rest.IndexOf("/", StringComparison.Ordinal);
        
                    if (secondDelimiterIndex < 0) {
                        if (rest == "{www.microsoft.com/SqlServer/Dts}LogProvider") {
                            return typeof(LogProvider);
                        }
                    } else {
                        firstSegment = rest.Substring(0, secondDelimiterIndex);
                        rest = rest.Substring(secondDelimiterIndex + 1);
        
                        if (firstSegment == "{www.microsoft.com/SqlServer/Dts}LogProvider") {
                            return LogProvider.GetReflectionInfoFromXmlParsePath(rest);
                        }
                    }
                }
                if (firstSegment == "Configurations") {
                    int secondDelimiterIndex = rest.IndexOf("/", StringComparison.Ordinal);
        
                    if (secondDelimiterIndex < 0) {
                        if (rest == "{www.microsoft.com/SqlServer/Dts}Configuration") {
                            return typeof(Configuration);
                        }
                    } else {
                        firstSegment = rest.Substring(0, secondDelimiterIndex);
                        rest = rest.Substring(secondDelimiterIndex + 1);
        
                        if (firstSegment == "{www.microsoft.com/SqlServer/Dts}Configuration") {
                            return Configuration.GetReflectionInfoFromXmlParsePath(rest);
                        }
                    }
                }
                if (firstSegment == "PackageVariables") {
                    int secondDelimiterIndex = rest.IndexOf("/", StringComparison.Ordinal);
        
                    if (secondDelimiterIndex < 0) {
                        if (rest == "{www.microsoft.com/SqlServer/Dts}PackageVariable") {
                            return typeof(PackageVariable);
                        }
                    } else {
                        firstSegment = rest.Substring(0, secondDelimiterIndex);
                        rest = rest.Substring(secondDelimiterIndex + 1);
        
                        if (firstSegment == "{www.microsoft.com/SqlServer/Dts}PackageVariable") {
                            return PackageVariable.GetReflectionInfoFromXmlParsePath(rest);
                        }
                    }
                }
                if (firstSegment == "PackageParameters") {
                    int secondDelimiterIndex = rest.IndexOf("/", StringComparison.Ordinal);
        
                    if (secondDelimiterIndex < 0) {
                        if (rest == "{www.microsoft.com/SqlServer/Dts}PackageParameter") {
                            return typeof(PackageParameter);
                        }
                    } else {
                        firstSegment = rest.Substring(0, secondDelimiterIndex);
                        rest = rest.Substring(secondDelimiterIndex + 1);
        
                        if (firstSegment == "{www.microsoft.com/SqlServer/Dts}PackageParameter") {
                            return PackageParameter.GetReflectionInfoFromXmlParsePath(rest);
                        }
                    }
                }
            }

            // Any path not resolved above is handed to Container2012's lookup along with the
            // remainder of the path.
            return Container2012.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary> Gets a list of potential parent properties.</summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties() {
            // Returns a new empty list, so no parent properties are reported for a package.
            return new List<PropertyInfo> {
            };
        }

        /// <summary>
        /// Two AstBasicIdentifiableNode are equal if and only if they have the same schema element contents and the same number of child Xml elements.
        /// Account for potential null node values in the comparison process.
        /// </summary>
        /// <param name="value">The value.</param>
        public override bool StructureEquals(object value) {
            // Null or any other type returns false without comparing anything. Otherwise the typed
            // overload below does the comparison.
            Package2012 val = value as Package2012;

            return (val != null) && StructureEquals(val);
        }

        /// <summary>
        /// Two AstBasicIdentifiableNode are equal if and only if they have the same schema element contents and the same number of child Xml elements.
        /// Account for potential null node values in the comparison process.
        /// </summary>
        /// <param name="value">The value.</param>
        private bool StructureEquals(Package2012 value) {
            // Base structure is compared first. Each collection is then checked by count and then
            // item by item, position by position, so [A, B] against [B, A] fails unless each pair
            // is structurally equal.
            if (!base.StructureEquals(value)) {
                return false;
            }

            // A count mismatch ends the comparison before any item is inspected.
            if (ConnectionManagers.Count != value.ConnectionManagers.Count) {
                return false;
            }

            for (int i = 0; i < ConnectionManagers.Count; i++) {
                // Items that are the same reference, including two nulls, are skipped. A null on
                // this side against a non-null on the other returns false.
                if (ConnectionManagers[i] != value.ConnectionManagers[i]) {
                    if (ConnectionManagers[i] == null || !ConnectionManagers[i].StructureEquals(value.ConnectionManagers[i])) {
                        return false;
                    }
                }
            }
            // Log providers are compared the same way: count first, then each position in order.
            if (LogProviders.Count != value.LogProviders.Count) {
                return false;
            }

            for (int i = 0; i < LogProviders.Count; i++) {
                if (LogProviders[i] != value.LogProviders[i]) {
                    if (LogProviders[i] == null || !LogProviders[i].StructureEquals(value.LogProviders[i])) {
                        return false;
                    }
                }
            }
            // Configurations follow the same count-then-position rule.
            if (Configurations.Count != value.Configurations.Count) {
                return false;
            }

            for (int i = 0; i < Configurations.Count; i++) {
                if (Configurations[i] != value.Configurations[i]) {
                    if (Configurations[i] == null || !Configurations[i].StructureEquals(value.Configurations[i])) {
                        return false;
                    }
                }
            }
            // Package variables follow the same count-then-position rule.
            if (PackageVariables.Count != value.PackageVariables.Count) {
                return false;
            }

            for (int i = 0; i < PackageVariables.Count; i++) {
                if (PackageVariables[i] != value.PackageVariables[i]) {
                    if (PackageVariables[i] == null || !PackageVariables[i].StructureEquals(value.PackageVariables[i])) {
                        return false;
                    }
                }
            }
            // Package parameters are the last collection compared.
            if (PackageParameters.Count != value.PackageParameters.Count) {
                return false;
            }

            for (int i = 0; i < PackageParameters.Count; i++) {
                if (PackageParameters[i] != value.PackageParameters[i]) {
                    if (PackageParameters[i] == null || !PackageParameters[i].StructureEquals(value.PackageParameters[i])) {
                        return false;
                    }
                }
            }

            // Ordinal string equality: two nulls match, but null and an empty string do not.
            if (DesignTimeProperties != value.DesignTimeProperties) {
                return false;
            }

            return true;
        }

        /// <summary> Gets FriendlyTypeName.</summary>
        public static new string FriendlyTypeNameStatic { 
            get { 
                // Matches the "Package2012" key in the friendly type name mapping, so
                // ResolveFriendlyTypeName can turn this name into the full type name.
                return "Package2012"; 
            } 
        }

        /// <summary> Gets FriendlyTypeName.</summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { 
            // Instance access to the static name, so every Package2012 reports the same friendly
            // type name.
            get { 
                return FriendlyTypeNameStatic; 
            } 
        }

        /// <summary>Calls all defined successors and returns a collection of triplets.</summary>
        /// <returns> A vulcan collection of triplets for all defined successors. </returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors() {
            // Base results come first, then each child's results, collection by collection in the
            // fixed order. The list is flattened and rebuilt on every call. DesignTimeProperties
            // adds nothing.
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> returnCollection = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            returnCollection.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            
            foreach (var child in ConnectionManagers) {
                returnCollection.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (var child in LogProviders) {
                returnCollection.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (var child in Configurations) {
                returnCollection.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (var child in PackageVariables) {
                returnCollection.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (var child in PackageParameters) {
                returnCollection.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            return returnCollection;
        }
        #endregion FrameworkItem Overrides

        #region IRootItem Members

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public System.Type TierFilteredRootItemType {
            // Always null for this root.
            get { return null; }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void AddRootNode(IFrameworkItem frameworkItem) {
            // All five casts are tried up front, but only the first match in the order parameter,
            // log provider, configuration, variable, connection manager is added. Null, or a type
            // matching none of them, is ignored without an error.
            PackageParameter package2012packageParameter = frameworkItem as PackageParameter;
            LogProvider log2012logProvider = frameworkItem as LogProvider;
            Configuration configuration2012configuration = frameworkItem as Configuration;
            PackageVariable variablepackageVariable = frameworkItem as PackageVariable;
            ConnectionManager connection2012connectionManager = frameworkItem as ConnectionManager;

            if (package2012packageParameter != null) {
                PackageParameters.Add((PackageParameter) package2012packageParameter);
            } else if (log2012logProvider != null) {
                LogProviders.Add((LogProvider) log2012logProvider);
            } else if (configuration2012configuration != null) {
                Configurations.Add((Configuration) configuration2012configuration);
            } else if (variablepackageVariable != null) {
                PackageVariables.Add((PackageVariable) variablepackageVariable);
            } else if (connection2012connectionManager != null) {
                ConnectionManagers.Add((ConnectionManager) connection2012connectionManager);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RemoveRootNode(IFrameworkItem frameworkItem) {
            // Uses the same priority order as AddRootNode and returns the result of the
            // collection's Remove. It returns false when the item is none of the five types or is
            // not in the matching collection.
            PackageParameter package2012packageParameter = frameworkItem as PackageParameter;
            if (package2012packageParameter != null) {
                return PackageParameters.Remove((PackageParameter) package2012packageParameter);
            }
            LogProvider log2012logProvider = frameworkItem as LogProvider;
            if (log2012logProvider != null) {
                return LogProviders.Remove((LogProvider) log2012logProvider);
            }
            Configuration configuration2012configuration = frameworkItem as Configuration;
            if (configuration2012configuration != null) {
                return Configurations.Remove((Configuration) configuration2012configuration);
            }
            PackageVariable variablepackageVariable = frameworkItem as PackageVariable;
            if (variablepackageVariable != null) {
                return PackageVariables.Remove((PackageVariable) variablepackageVariable);
            }
            ConnectionManager connection2012connectionManager = frameworkItem as ConnectionManager;
            if (connection2012connectionManager != null) {
                return ConnectionManagers.Remove((ConnectionManager) connection2012connectionManager);
            }

            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollection(object collection) {
            // Compares references with the five live collections. Another collection holding the
            // same items returns false.
            return
                collection == ConnectionManagers ||
                collection == LogProviders ||
                collection == Configurations ||
                collection == PackageVariables ||
                collection == PackageParameters;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static bool IsRootCollectionObjectType(System.Type type) {
            // IsAssignableFrom accepts subclasses. A type derived from LogProvider returns true
            // here even though GetRootCollectionName(Type) returns null for it.
            return typeof(ConnectionManager).IsAssignableFrom(type) ||
                    typeof(LogProvider).IsAssignableFrom(type) ||
                    typeof(Configuration).IsAssignableFrom(type) ||
                    typeof(PackageVariable).IsAssignableFrom(type) ||
                    typeof(PackageParameter).IsAssignableFrom(type);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollectionObject(IFrameworkItem frameworkItem) {
            // True exactly when the item is one of the five types or a subclass of one; null
            // returns false.
            return GetRootCollectionName(frameworkItem) != null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(IFrameworkItem frameworkItem) {
            // The is tests accept subclasses and are checked in a fixed order. Null falls through
            // to null.
            if (frameworkItem is PackageParameter) {
                return "PackageParameters";
            } else if (frameworkItem is LogProvider) {
                return "LogProviders";
            } else if (frameworkItem is Configuration) {
                return "Configurations";
            } else if (frameworkItem is PackageVariable) {
                return "PackageVariables";
            } else if (frameworkItem is ConnectionManager) {
                return "ConnectionManagers";
            } else {
                return null;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(System.Type type) {
            // Exact type equality, so only the five base types themselves map to a name.
            // Subclasses and null return null.
            if (type == typeof(PackageParameter)) {
                return "PackageParameters";
            } else if (type == typeof(LogProvider)) {
                return "LogProviders";
            } else if (type == typeof(Configuration)) {
                return "Configurations";
            } else if (type == typeof(PackageVariable)) {
                return "PackageVariables";
            } else if (type == typeof(ConnectionManager)) {
                return "ConnectionManagers";
            } else {
                return null;
            }
        }

        /// <summary>
        /// Both names must match exactly. For example, collection "LogProviders" with any element
        /// other than the log provider element returns null, and so does an unknown collection
        /// name.
        /// </summary>
        public System.Type GetRootItemType(string collectionName, string elementName) {
            if (collectionName == "PackageParameters") {
                if (elementName == "{www.microsoft.com/SqlServer/Dts}PackageParameter") {
                    return typeof(PackageParameter);
                }
            } else if (collectionName == "LogProviders") {
                if (elementName == "{www.microsoft.com/SqlServer/Dts}LogProvider") {
                    return typeof(LogProvider);
                }
            } else if (collectionName == "Configurations") {
                if (elementName == "{www.microsoft.com/SqlServer/Dts}Configuration") {
                    return typeof(Configuration);
                }
            } else if (collectionName == "PackageVariables") {
                if (elementName == "{www.microsoft.com/SqlServer/Dts}PackageVariable") {
                    return typeof(PackageVariable);
                }
            } else if (collectionName == "ConnectionManagers") {
                if (elementName == "{www.microsoft.com/SqlServer/Dts}ConnectionManager") {
                    return typeof(ConnectionManager);
                }
            }

            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string RootItemXsdName {
            // Fixed qualified name of the root element in the Dts namespace, independent of
            // GetSchemaLocalName.
            get { return "{www.microsoft.com/SqlServer/Dts}Executable"; }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName) {
            string resolvedName;
            if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out resolvedName)) {
                return resolvedName;
            }

            return friendlyTypeName;
        }

        /// <summary>
        /// Returns the shared static dictionary itself, not a copy, so a change made through it
        /// affects ResolveFriendlyTypeName for every caller.
        /// </summary>
        public static Dictionary<string, string> GetFriendlyTypeNames() {
            return _friendlyTypeNameMapping;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context) {
            // Contexts built for another item are ignored, so only the item that owns the context
            // parses its element.
            if (context.FrameworkItem != this) {
                return;
            }

            Parse(context.XElement, context);
        }

        /// <summary> Handles the parses for child items.</summary>
        /// <param name="child">The child.</param>
        /// <param name="context">The context.</param>
        protected override void ParseChild(XElement child, ParserContext context) {
            // Collection 'configurations' on node 'package'
            if (child.Name == XName.Get("Configurations", context.LanguageSettings.DefaultXmlNamespace)) {
                // Wrapper names are matched in the language's default namespace and items in the
                // Dts namespace. Only matching elements advance the index: Configuration, a
                // comment element and Configuration get indexes 0 and 1.
                int index = 0;
                foreach (XElement element in child.Elements()) {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}Configuration")) {
                        // XmlMapping and the file fields are set before ParseInto, so the node
                        // knows its place while it parses. It is added to the collection only
                        // after it is fully parsed.
                        Configuration node = Configuration.CreateConfiguration(this, context.ContextParameter, element);
                        node.BimlFile = context.BimlFile;
                        node.XmlMapping.Index = index++;
                        node.XmlMapping.PropertyName = "Configurations";
                        node.XmlMapping.FlowFile = context.BimlFile;
                        node.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, node);
                        node.ParseInto(subContext);
                        Configurations.Add(node);
                    }
                }
        
            // Collection 'connections' on node 'package'
            } else if (child.Name == XName.Get("ConnectionManagers", context.LanguageSettings.DefaultXmlNamespace)) {
                int index = 0;
                foreach (XElement element in child.Elements()) {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}ConnectionManager")) {
                        // The factory result is cast to ConnectionManager, and the node is then
                        // set up in the same order as configurations.
                        ConnectionManager node = (ConnectionManager)ConnectionManager.CreateConnectionManager(this, context.ContextParameter, element);
                        node.BimlFile = context.BimlFile;
                        node.XmlMapping.Index = index++;
                        node.XmlMapping.PropertyName = "ConnectionManagers";
                        node.XmlMapping.FlowFile = context.BimlFile;
                        node.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, node);
                        node.ParseInto(subContext);
                        ConnectionManagers.Add(node);
                    }
                }
                        
            // Property 'designtimeproperties' on node 'package'
            } else if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}DesignTimeProperties")) {
                // XElement.Value joins all descendant text. The value goes through the setter, so
                // the read-only rule applies, and the annotations link the element back to this
                // node and property name.
                DesignTimeProperties = child.Value;
                child.AddAnnotation(this);
                child.AddAnnotation("DesignTimeProperties");
        
            // Collection 'logproviders' on node 'package'
            } else if (child.Name == XName.Get("LogProviders", context.LanguageSettings.DefaultXmlNamespace)) {
                // Log providers are parsed the same way, each with its own running index that
                // starts at 0 for this wrapper.
                int index = 0;
                foreach (XElement element in child.Elements()) {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}LogProvider")) {
                        LogProvider node = LogProvider.CreateLogProvider(this, context.ContextParameter, element);
                        node.BimlFile = context.BimlFile;
                        node.XmlMapping.Index = index++;
                        node.XmlMapping.PropertyName = "LogProviders";
                        node.XmlMapping.FlowFile = context.BimlFile;
                        node.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, node);
                        node.ParseInto(subContext);
                        LogProviders.Add(node);
                    }
                }
        
            // Collection 'package parameters' on node 'package'
            } else if (child.Name == XName.Get("PackageParameters", context.LanguageSettings.DefaultXmlNamespace)) {
                int index = 0;
                foreach (XElement element in child.Elements()) {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}PackageParameter")) {
                        // Built with the constructor rather than a factory, so the element is not
                        // used until ParseInto reads it through the subcontext.
                        PackageParameter node = new PackageParameter(this);
                        node.BimlFile = context.BimlFile;
                        node.XmlMapping.Index = index++;
                        node.XmlMapping.PropertyName = "PackageParameters";
                        node.XmlMapping.FlowFile = context.BimlFile;
                        node.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, node);
                        node.ParseInto(subContext);
                        PackageParameters.Add(node);
                    }
                }
        
            // Collection 'package variables' on node 'package'
            } else if (child.Name == XName.Get("PackageVariables", context.LanguageSettings.DefaultXmlNamespace)) {
                int index = 0;
                foreach (XElement element in child.Elements()) {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}PackageVariable")) {
                        // The factory result is cast to PackageVariable, and the node gets the
                        // same index and mapping setup before parsing.
                        PackageVariable node = (PackageVariable)PackageVariable.CreatePackageVariable(this, context.ContextParameter, element);
                        node.BimlFile = context.BimlFile;
                        node.XmlMapping.Index = index++;
                        node.XmlMapping.PropertyName = "PackageVariables";
                        node.XmlMapping.FlowFile = context.BimlFile;
                        node.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, node);
                        node.ParseInto(subContext);
                        PackageVariables.Add(node);
                    }
                }
            } else {
                // Any element not recognized here, such as the container's own children, is parsed
                // by Container2012.
                base.ParseChild(child, context);
            }
        }

        /// <summary>
        /// A null default means a new package writes no DesignTimeProperties element.
        /// </summary>
        public static new string DesignTimePropertiesDefaultValue {
            get {
                return null;
            }
        }

        /// <summary> Gets the propertyName's default value.</summary>
        /// <param name="propertyName"> The propertyName. </param>
        public static new object GetDefaultValue(string propertyName) {
            // Only DesignTimeProperties is answered here; every other name goes to Container2012.
            if (propertyName == "DesignTimeProperties") {
                return DesignTimePropertiesDefaultValue;
            }

            return Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2012.GetDefaultValue(propertyName);
        }

        /// <summary> Gets the propertyName's default value.</summary>
        /// <param name="propertyName"> The propertyName. </param>
        public static new T GetDefaultValue<T>(string propertyName) {
            // A direct cast: asking for a value type T when the default is null throws
            // NullReferenceException during unboxing.
            return (T) GetDefaultValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace) {
            // The element name comes from GetSchemaLocalName, so a root package writes the
            // executable element. The default namespace attribute is added only when requested,
            // and children are always called with false.
            string nodeName = GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", nodeName);
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace) {
                builder.Append(" xmlns=\"http://schemas.emitter.example/SsisEmitter.xsd\"");
            }
            // Emits a self-closing tag when there is nothing to nest. HasAnyBimlChildNodes and
            // GetBimlChildFragment must agree, or an empty pair of tags or lost children results.
            if (!HasAnyBimlChildNodes()) {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", nodeName);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) {
            // Collection (1:m) 'connections' on node 'package'
            bool returnValue = base.GetBimlChildFragment(builder, indentCount);
            if (ConnectionManagers.Count > 0) {
                returnValue = true;
                builder.AppendLine(indentCount, "<DTS:ConnectionManagers>");
                foreach (ConnectionManager child in ConnectionManagers) {
                    // Each child is indented one level inside its wrapper and never repeats the
                    // default namespace.
                    child.GetBimlFragment(builder, indentCount + 1, false);
                }
        
                builder.AppendLine(indentCount, "</DTS:ConnectionManagers>");
            }
            // Collection (1:m) 'logproviders' on node 'package'
            if (LogProviders.Count > 0) {
                // Log providers follow connection managers in the output, whatever their order in
                // the parsed source.
                returnValue = true;
                builder.AppendLine(indentCount, "<DTS:LogProviders>");
                foreach (LogProvider child in LogProviders) {
                    child.GetBimlFragment(builder, indentCount + 1, false);
                }
        
                builder.AppendLine(indentCount, "</DTS:LogProviders>");
            }
            // Collection (1:m) 'configurations' on node 'package'
            if (Configurations.Count > 0) {
                // Configurations are written third, with their wrapper only when at least one
                // exists.
                returnValue = true;
                builder.AppendLine(indentCount, "<DTS:Configurations>");
                foreach (Configuration child in Configurations) {
                    child.GetBimlFragment(builder, indentCount + 1, false);
                }
        
                builder.AppendLine(indentCount, "</DTS:Configurations>");
            }
            // Collection (1:m) 'package variables' on node 'package'
            if (PackageVariables.Count > 0) {
                // Package variables follow configurations.
                returnValue = true;
                builder.AppendLine(indentCount, "<DTS:PackageVariables>");
                foreach (PackageVariable child in PackageVariables) {
                    child.GetBimlFragment(builder, indentCount + 1, false);
                }
        
                builder.AppendLine(indentCount, "</DTS:PackageVariables>");
            }
            // Collection (1:m) 'package parameters' on node 'package'
            if (PackageParameters.Count > 0) {
                // Package parameters are the last collection written before DesignTimeProperties.
                returnValue = true;
                builder.AppendLine(indentCount, "<DTS:PackageParameters>");
                foreach (PackageParameter child in PackageParameters) {
                    child.GetBimlFragment(builder, indentCount + 1, false);
                }
        
                builder.AppendLine(indentCount, "</DTS:PackageParameters>");
            }
            // Property (1:1) 'designtimeproperties' on node 'package'
            returnValue = true;
            // The value is escaped as XML text. Null writes nothing, while an empty string writes
            // an empty element.
            if (DesignTimeProperties != null) {
                builder.AppendLine(indentCount, "<DTS:DesignTimeProperties>{0}</DTS:DesignTimeProperties>", UnencodedXml.EscapeXmlText(DesignTimeProperties == null ? string.Empty : DesignTimeProperties.ToString()));
            }

            return returnValue;
        }

        /// <summary> Determines whether this instance has any biml child nodes.</summary>
        /// <returns>true if this instance has any biml child nodes; otherwise, false.</returns>
        protected override bool HasAnyBimlChildNodes() {
            // Mirrors the output above: any non-empty collection, a non-null DesignTimeProperties
            // (an empty string included) or base children force a full element.
            return
                ConnectionManagers.Count > 0 ||
                LogProviders.Count > 0 ||
                Configurations.Count > 0 ||
                PackageVariables.Count > 0 ||
                PackageParameters.Count > 0 ||
                DesignTimeProperties != null ||
                base.HasAnyBimlChildNodes();
        }

        /// <summary>Take all instances of friendly type names and resolve the proper type for lookup.</summary>
        private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string> {
            { "Node", "Ixvatro.Biml.SsisEmitter.Model.AstNode" },
            { "NamedItem", "Ixvatro.Biml.SsisEmitter.Model.NamedItem" },
            { "PipelineProperty", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelineProperty" },
            { "Connection", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Connection" },
            { "Pipeline", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Pipeline" },
            { "Path", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Path" },
            { "PipelinePropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelinePropertyProvider" },
            { "Component", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Component" },
            { "InputOutputBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputBase" },
            { "Output", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Output" },
            { "Input", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Input" },
            { "ColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ColumnBase" },
            { "ExternalMetadataColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumn" },
            { "InputOutputColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputColumnBase" },
            { "OutputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.OutputColumn" },
            { "InputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputColumn" },
            { "DtsProperty", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.DtsProperty" },
            { "VariableValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.VariableValue" },
            { "ParameterValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ParameterValue" },
            { "ExecutableReference", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ExecutableReference" },
            { "SelectedLogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.SelectedLogProvider" },
            { "ExternalMetadataColumns", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumns" },
            { "PropertyExpression", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyExpression" },
            { "PropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyProvider" },
            { "Executable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable" },
            { "Container", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container" },
            { "Package", "Ixvatro.Biml.SsisEmitter.Model.Package" },
            { "EventHandler", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler" },
            { "Executable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2008" },
            { "Container2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2008" },
            { "Package2008", "Ixvatro.Biml.SsisEmitter.Model.Package2008" },
            { "EventHandler2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2008" },
            { "Executable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2012" },
            { "Container2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2012" },
            { "Package2012", "Ixvatro.Biml.SsisEmitter.Model.Package2012" },
            { "EventHandler2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2012" },
            { "Configuration", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration" },
            { "Configuration2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2008" },
            { "Configuration2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2012" },
            { "ControlFlowBase", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ControlFlowBase" },
            { "LogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider" },
            { "LogProvider2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2008" },
            { "LogProvider2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2012" },
            { "ConnectionManager", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager" },
            { "ConnectionManager2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2012" },
            { "ConnectionManager2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2008" },
            { "LoggingOptions", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions" },
            { "LoggingOptions2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2008" },
            { "LoggingOptions2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2012" },
            { "PrecedenceConstraint", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint" },
            { "PrecedenceConstraint2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2008" },
            { "PrecedenceConstraint2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2012" },
            { "Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable" },
            { "Variable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2008" },
            { "Variable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2012" },
            { "ForEachVariableMapping", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping" },
            { "ForEachVariableMapping2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2008" },
            { "ForEachVariableMapping2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2012" },
            { "Package Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable" },
            { "PackageVariable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2008" },
            { "PackageVariable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2012" },
            { "Package Parameter", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageParameter" },
        };

        /// <summary>
        /// Explicit interface implementation that is reachable only through an IFrameworkItem
        /// reference. It forwards the property name to the base ForceNotifyPropertyChanged
        /// unchanged.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            base.ForceNotifyPropertyChanged(propertyName);
        }
        #endregion IRootItem Members
    }
}

#pragma warning restore 1591 // Enable "Missing XML Comment" for public members
