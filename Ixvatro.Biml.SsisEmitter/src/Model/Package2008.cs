/*
 * Models a package node in an object tree that is read from DTS-namespace markup and written back
 * to it. Besides what Container2008 supplies, it owns four child lists (log providers, connection
 * managers, configurations, package variables) and one DesignTimeProperties text value. ParseChild
 * builds children from XML elements and adds them to their lists. The collection-change handlers
 * tag each added child's XmlMapping.PropertyName and forward the event. DuplicateInto,
 * StructureEquals and GetBimlFragment walk the four lists in a fixed order, while id, path and
 * default-value lookups are passed to static Package helpers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Exceptions.Framework;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Locking.Singletons;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using Ixvatro.Utility.Evaluation;
using Ixvatro.Utility.Common;
using Ixvatro.Biml.SsisEmitter;

namespace Ixvatro.Biml.SsisEmitter.Model
{
    /// <summary>
    /// Adds the package-level child lists to Container2008, and its constructor fixes the platform
    /// version passed to the default-value helper.
    /// </summary>
    public class Package2008 : Container2008, IPackage
    {
        /// <summary>
        /// Binds DTS LogProvider child elements to this list; the getter only exposes the list
        /// built in InitializeAstNode, so callers add or remove items rather than replace the list.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}LogProvider", PropertyRole.Child, SchemaType.Element, true)]
        public VulcanCollection<LogProvider> LogProviders
        {
            get
            {
                return _logProviders;
            }
        }

        /// <summary>
        /// Owned list whose ParentItem is this package; it is assigned by InitializeAstNode during
        /// construction.
        /// </summary>
        private VulcanCollection<LogProvider> _logProviders;

        /// <summary>
        /// Receives DTS ConnectionManager elements; ParseChild and AddRootNode both add to this
        /// same list instance.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ConnectionManager", PropertyRole.Child, SchemaType.Element, true)]
        public VulcanCollection<ConnectionManager> ConnectionManagers
        {
            get
            {
                return _connectionManagers;
            }
        }

        private VulcanCollection<ConnectionManager> _connectionManagers;

        /// <summary>
        /// Receives DTS Configuration elements; items keep their insertion order, which later
        /// drives emission and comparison order.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Configuration", PropertyRole.Child, SchemaType.Element, true)]
        public VulcanCollection<Configuration> Configurations
        {
            get
            {
                return _configurations;
            }
        }

        private VulcanCollection<Configuration> _configurations;

        /// <summary>
        /// Receives DTS PackageVariable elements and, like the other three lists, is read-only as a
        /// property.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PackageVariable", PropertyRole.Child, SchemaType.Element, true)]
        public VulcanCollection<PackageVariable> PackageVariables
        {
            get
            {
                return _packageVariables;
            }
        }

        private VulcanCollection<PackageVariable> _packageVariables;

        /// <summary>
        /// Raw text of the DesignTimeProperties element; null means no such element is emitted.
        /// </summary>
        private string _designTimeProperties;
        /// <summary>
        /// Becomes true when an accepted assignment differs from the value held at that moment, and
        /// stays true afterwards.
        /// </summary>
        private bool _isDesignTimePropertiesExplicitlySet;
        /// <summary>
        /// Incremented by every assignment that passes the read-only check, whether or not the
        /// value changes.
        /// </summary>
        private int _countSetDesignTimeProperties;
        /// <summary>
        /// Bound to the CData content of a single DTS child element rather than to a list of
        /// elements.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DesignTimeProperties", PropertyRole.Child, SchemaType.CData, false)]
        public string DesignTimeProperties
        {
            get
            {
                return _designTimeProperties;
            }
            set
            {
                // Writes to a read-only node are dropped silently unless the global
                // OverrideReadOnlyFrameworkItems switch is on; no exception is raised.
                if (!(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)) return;

                _countSetDesignTimeProperties++;

                // With change infrastructure globally disabled, the value is always stored but no
                // event is raised; the explicit-set flag still rises only on an actual change.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    if (_designTimeProperties != value)
                    {
                        _isDesignTimePropertiesExplicitlySet = true;
                    }
                    _designTimeProperties = value;
                    return;
                }
                else
                {
                    // Strings compare by value, so assigning equal text does nothing here: setting
                    // "a" twice raises exactly one change notification.
                    if (_designTimeProperties != value)
                    {
                        var oldValue = _designTimeProperties;
                        _designTimeProperties = value;
                        _isDesignTimePropertiesExplicitlySet = true;
                        // Local listeners are told first and the notification target second, and
                        // both see the new value already stored.
                        VulcanOnPropertyChanged("DesignTimeProperties", oldValue, _designTimeProperties);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DesignTimeProperties"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a property by exact, case-sensitive name. The five package-level names are
        /// answered here, and every other name, unknown ones included, is passed on to the base
        /// implementation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "LogProviders")
            {
                return LogProviders;
            }
            if (propertyName == "ConnectionManagers")
            {
                return ConnectionManagers;
            }
            if (propertyName == "Configurations")
            {
                return Configurations;
            }
            if (propertyName == "PackageVariables")
            {
                return PackageVariables;
            }
            if (propertyName == "DesignTimeProperties")
            {
                return DesignTimeProperties;
            }

            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Sends a change to the handler for the named list and then always lets the base see the
        /// same event too. The names are distinct, so at most one handler runs per call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "LogProviders")
            {
                _logProviders_CollectionChanged(sender, e);
            }
            if (propertyName == "ConnectionManagers")
            {
                _connectionManagers_CollectionChanged(sender, e);
            }
            if (propertyName == "Configurations")
            {
                _configurations_CollectionChanged(sender, e);
            }
            if (propertyName == "PackageVariables")
            {
                _packageVariables_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// On Add or Replace, each incoming item has its XmlMapping.PropertyName set to this list's
        /// name, so items added outside ParseChild still map to the right element. The event is
        /// then forwarded for every kind of action.
        /// </summary>
        private void _logProviders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The action check has to come first, because a Reset event carries no NewItems and
            // the loop would fail on it.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Each new item must implement IXObjectMappingProvider; otherwise the cast throws
                // InvalidCastException.
                foreach (IFrameworkItem item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "LogProviders";
                }
            }

            // Removals, moves and resets skip the tagging above but are still reported, first to
            // local listeners and then to the notification target if one is attached.
            VulcanOnCollectionPropertyChanged("LogProviders", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "LogProviders", e);
            }
        }

        /// <summary>
        /// Same steps as the log-provider handler, tagging new items with "ConnectionManagers".
        /// </summary>
        private void _connectionManagers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "ConnectionManagers";
                }
            }

            VulcanOnCollectionPropertyChanged("ConnectionManagers", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ConnectionManagers", e);
            }
        }

        /// <summary>
        /// Same steps again, tagging new items with "Configurations".
        /// </summary>
        private void _configurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "Configurations";
                }
            }

            VulcanOnCollectionPropertyChanged("Configurations", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Configurations", e);
            }
        }

        /// <summary>
        /// Same steps again, tagging new items with "PackageVariables".
        /// </summary>
        private void _packageVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "PackageVariables";
                }
            }

            VulcanOnCollectionPropertyChanged("PackageVariables", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PackageVariables", e);
            }
        }


        /// <summary>
        /// Copying and merging are not offered by this type: both overrides throw
        /// NotImplementedException whatever they are passed, so Duplicate is the way to clone a
        /// package.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Incremental emission is refused in the same way, so whole-fragment output through
        /// GetBimlFragment is the path that produces markup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }


        /// <summary>
        /// Creates the symbol table and the four child lists, each told its owner and property name
        /// so that later additions know where they belong. Calling it again would replace the lists
        /// and drop existing children.
        /// </summary>
        private void InitializeAstNode()
        {
            SymbolTable = new SymbolTable(this);
            _logProviders = new VulcanCollection<LogProvider> { ParentItem = this, PropertyName = "LogProviders" };
            _connectionManagers = new VulcanCollection<ConnectionManager> { ParentItem = this, PropertyName = "ConnectionManagers" };
            _configurations = new VulcanCollection<Configuration> { ParentItem = this, PropertyName = "Configurations" };
            _packageVariables = new VulcanCollection<PackageVariable> { ParentItem = this, PropertyName = "PackageVariables" };
        }

        /// <summary>
        /// Builds a new list on each call: the base container's defined nodes first, then log
        /// providers, connection managers, configurations and package variables in list order.
        /// Example: two base nodes plus one connection manager and one variable give four entries.
        /// A null list is skipped rather than throwing.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> definedNodes = new VulcanCollection<IFrameworkItem>();
            definedNodes.AddRange(base.DefinedAstNodes());
            if (_logProviders != null)
            {
                foreach (LogProvider node in _logProviders)
                {
                    definedNodes.Add(node);
                }
            }
            if (_connectionManagers != null)
            {
                foreach (ConnectionManager node in _connectionManagers)
                {
                    definedNodes.Add(node);
                }
            }
            if (_configurations != null)
            {
                foreach (Configuration node in _configurations)
                {
                    definedNodes.Add(node);
                }
            }
            if (_packageVariables != null)
            {
                foreach (PackageVariable node in _packageVariables)
                {
                    definedNodes.Add(node);
                }
            }
            return definedNodes;
        }

        /// <summary>
        /// A package with no parent, or whose mapping has no property name, is written as
        /// DTS:Executable. A package placed under another item uses whatever name the base
        /// computes.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return ParentItem == null || this.XmlMapping.PropertyName == null ? @"DTS:Executable" : base.GetSchemaLocalName();
        }

        /// <summary>
        /// Runs InitializeAstNode before Package.PopulateDefaultValues so that the lists and symbol
        /// table exist when the helper receives this object; the version argument selects the 2008
        /// defaults.
        /// </summary>
        public Package2008(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeAstNode();
            Package.PopulateDefaultValues(this, Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2008);
        }

        /// <summary>
        /// Assigned once in InitializeAstNode; the full Duplicate overload uses it to pair each
        /// source definition with its copy.
        /// </summary>
        public SymbolTable SymbolTable { get; private set; }

        public VulcanCollection<IFrameworkItem> Items { get; private set; }

        public IBuildSettings BuildSettings { get; set; }

        /// <summary>
        /// The lookup helpers here do no work of their own: each calls the matching static Package
        /// method and passes this package as the IPackage to search.
        /// </summary>
        public bool LogProviderExists(string name)
        {
            return Package.LogProviderExists((IPackage)this, name);
        }

        public string GetLogProviderId(string name)
        {
            return Package.GetLogProviderId((IPackage)this, name);
        }

        public bool ConnectionManagerExists(Ixvatro.Biml.SsisEmitter.IR.Context context, string name)
        {
            return Package.ConnectionManagerExists(context, (IPackage)this, name);
        }

        /// <summary>
        /// These overloads differ only in how the connection is identified (by node, by name, or by
        /// name plus connection type); the IR context is passed through unchanged.
        /// </summary>
        public string GetConnectionManagerId(Ixvatro.Biml.SsisEmitter.IR.Context context, Ixvatro.Languages.Biml.AstNamedNode connectionNode)
        {
            return Package.GetConnectionManagerId(context, (IPackage)this, connectionNode);
        }

        public string GetConnectionManagerRefId(Ixvatro.Biml.SsisEmitter.IR.Context context, string name)
        {
            return Package.GetConnectionManagerRefId(context, (IPackage)this, name);
        }

        public string GetConnectionManagerId(Ixvatro.Biml.SsisEmitter.IR.Context context, string name)
        {
            return Package.GetConnectionManagerId(context, (IPackage)this, name);
        }

        public string GetConnectionManagerId(Ixvatro.Biml.SsisEmitter.IR.Context context, string name, string connectionType)
        {
            return Package.GetConnectionManagerId(context, (IPackage)this, name, connectionType);
        }

        /// <summary>
        /// Not stored: every read calls Package.GetPackagePath again with this package.
        /// </summary>
        public string PackagePath
        {
            get
            {
                return Package.GetPackagePath(this);
            }
        }

        public string PackageFileName { get; set; }

        public string PackageFolder { get; set; }

        public string ProjectFileName { get; set; }

        /// <summary>
        /// Replaces the inherited RefId with the value of Package.GetRefId, which receives nothing
        /// from this instance.
        /// </summary>
        public override string RefId
        {
            get
            {
                return Package.GetRefId;
            }
        }

        /// <summary>
        /// A package forms its own binding scope: the result is a new one-element list holding this
        /// node's ScopeBoundary.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        /// <summary>
        /// The four Duplicate overloads lead to the last one; missing arguments become the current
        /// ParentItem and a fresh, empty mapping.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            return Duplicate(this.ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(this.ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// SymbolTable first fills duplicateMapping with a copy for each source definition, and
        /// that set must include this package. DuplicateInto then fills those copies. If this
        /// package has no entry, the indexer throws KeyNotFoundException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Base container state is copied first, and then the target is checked: it must be a
        /// Package2008 or a derived type, otherwise ArgumentException is thrown.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            if (targetItem == null || !typeof(Package2008).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");
            Package2008 target = (Package2008)targetItem;

            // Each child's copy must already be in the mapping. It is added to the target list
            // before its own contents are copied, so the list handler tags its mapping first. List
            // order is kept, so copies line up index for index with the source.
            foreach (LogProvider node in LogProviders)
            {
                var duplicate = duplicateMapping[node];
                target.LogProviders.Add((LogProvider)duplicate);
                node.DuplicateInto(duplicate, duplicateMapping);
            }

            foreach (ConnectionManager node in ConnectionManagers)
            {
                var duplicate = duplicateMapping[node];
                target.ConnectionManagers.Add((ConnectionManager)duplicate);
                node.DuplicateInto(duplicate, duplicateMapping);
            }

            foreach (Configuration node in Configurations)
            {
                var duplicate = duplicateMapping[node];
                target.Configurations.Add((Configuration)duplicate);
                node.DuplicateInto(duplicate, duplicateMapping);
            }

            foreach (PackageVariable node in PackageVariables)
            {
                var duplicate = duplicateMapping[node];
                target.PackageVariables.Add((PackageVariable)duplicate);
                node.DuplicateInto(duplicate, duplicateMapping);
            }

            // Copied through the public setter, so a read-only target ignores it and a changed
            // value raises the usual notifications.
            target.DesignTimeProperties = DesignTimeProperties;
        }

        /// <summary>
        /// Returns a bare package with no children. The nested initializer writes into the new
        /// instance's existing XmlMapping object, copying only the property name and the element
        /// name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new Package2008(parentItem)
            {
                XmlMapping = {
                   PropertyName = this.XmlMapping.PropertyName,
                   XmlElementName = this.XmlMapping.XmlElementName
                }
            };
        }

        /// <summary>
        /// Turns a slash-separated parse path into reflection info. "Biml" gives the type itself,
        /// "Biml/Configurations" gives that PropertyInfo, and "Biml/Foo" or "Biml/A/B" is passed to
        /// Container2008 as "Foo" or "A/B". Any other start gives null. Matching is ordinal, and a
        /// null input throws NullReferenceException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            if (input.StartsWith("Biml/", StringComparison.Ordinal))
            {
                // Drops the "Biml/" prefix so that the rest of the path is relative to the
                // package.
                input = input.Substring(5);
            }
            else if (input == "Biml")
            {
                return typeof(Package2008);
            }
            else
            {
                return null;
            }
            // Only a single-segment remainder can name a package property; deeper paths and
            // unmatched names go to the container.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                if (input == "LogProviders")
                {
                    return typeof(Package2008).GetProperty("LogProviders");
                }
                if (input == "ConnectionManagers")
                {
                    return typeof(Package2008).GetProperty("ConnectionManagers");
                }
                if (input == "Configurations")
                {
                    return typeof(Package2008).GetProperty("Configurations");
                }
                if (input == "PackageVariables")
                {
                    return typeof(Package2008).GetProperty("PackageVariables");
                }
                if (input == "DesignTimeProperties")
                {
                    return typeof(Package2008).GetProperty("DesignTimeProperties");
                }
            }
            return Container2008.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Reports no parent properties: the result is always a new empty list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>();
        }

        /// <summary>
        /// Any value that is not a Package2008, null included, compares unequal; derived types pass
        /// the cast.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            Package2008 that = value as Package2008;
            return that != null && StructureEquals(that);
        }

        /// <summary>
        /// Compares structure rather than references: base state first, then each list by count and
        /// position, then DesignTimeProperties. Swapping two otherwise identical connection
        /// managers makes the packages unequal.
        /// </summary>
        private bool StructureEquals(Package2008 value)
        {
            if (!base.StructureEquals(value)) return false;

            if (LogProviders.Count != value.LogProviders.Count) return false;

            for (int i = 0; i < LogProviders.Count; i++)
            {
                // A pair passes when both entries are the same reference (two nulls included) or
                // when the left item's StructureEquals accepts the right one; a null left item
                // against a non-null right item fails.
                if (LogProviders[i] != value.LogProviders[i] &&
                   (LogProviders[i] == null || (!LogProviders[i].StructureEquals(value.LogProviders[i]))))
                {
                    return false;
                }
            }

            if (ConnectionManagers.Count != value.ConnectionManagers.Count) return false;

            for (int i = 0; i < ConnectionManagers.Count; i++)
            {
                if (ConnectionManagers[i] != value.ConnectionManagers[i] &&
                   (ConnectionManagers[i] == null || (!ConnectionManagers[i].StructureEquals(value.ConnectionManagers[i]))))
                {
                    return false;
                }
            }

            if (Configurations.Count != value.Configurations.Count) return false;

            for (int i = 0; i < Configurations.Count; i++)
            {
                if (Configurations[i] != value.Configurations[i] &&
                   (Configurations[i] == null || (!Configurations[i].StructureEquals(value.Configurations[i]))))
                {
                    return false;
                }
            }

            if (PackageVariables.Count != value.PackageVariables.Count) return false;

            for (int i = 0; i < PackageVariables.Count; i++)
            {
                if (PackageVariables[i] != value.PackageVariables[i] &&
                   (PackageVariables[i] == null || (!PackageVariables[i].StructureEquals(value.PackageVariables[i]))))
                {
                    return false;
                }
            }

            // String comparison by value: two nulls match, and null differs from any text, even
            // empty text.
            if (DesignTimeProperties != value.DesignTimeProperties) return false;

            return true;
        }

        /// <summary>
        /// Constant display name, shared by the instance property and the static accessor.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }
        public static string FriendlyTypeNameStatic { get { return "Package2008"; } }

        /// <summary>
        /// Gathers reference tuples from the base container and then from every child of the four
        /// lists, in the same order used for emission. Duplicates across children are kept.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var itemsReferenced = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            itemsReferenced.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (LogProvider item in LogProviders)
            {
                itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (ConnectionManager item in ConnectionManagers)
            {
                itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (Configuration item in Configurations)
            {
                itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (PackageVariable item in PackageVariables)
            {
                itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            return itemsReferenced;
        }
        /// <summary>
        /// Returns null for this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Type TierFilteredRootItemType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Puts an item into the list matching its runtime type, tested in the order connection
        /// manager, configuration, log provider, package variable; the first match wins. Null and
        /// any other type are ignored without error.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void AddRootNode(IFrameworkItem frameworkItem)
        {
            var connectionManager = frameworkItem as ConnectionManager;
            if (connectionManager != null)
            {
                this.ConnectionManagers.Add(connectionManager);
                return;
            }
            var configuration = frameworkItem as Configuration;
            if (configuration != null)
            {
                this.Configurations.Add(configuration);
                return;
            }
            var logProvider = frameworkItem as LogProvider;
            if (logProvider != null)
            {
                this.LogProviders.Add(logProvider);
                return;
            }
            var packageVariable = frameworkItem as PackageVariable;
            if (packageVariable != null)
            {
                this.PackageVariables.Add(packageVariable);
            }
        }

        /// <summary>
        /// Mirrors AddRootNode and returns the list's Remove result, so false means the item was
        /// absent. Unsupported types and null also give false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RemoveRootNode(IFrameworkItem frameworkItem)
        {
            var connectionManager = frameworkItem as ConnectionManager;
            if (connectionManager != null)
            {
                return this.ConnectionManagers.Remove(connectionManager);
            }
            var configuration = frameworkItem as Configuration;
            if (configuration != null)
            {
                return this.Configurations.Remove(configuration);
            }
            var logProvider = frameworkItem as LogProvider;
            if (logProvider != null)
            {
                return this.LogProviders.Remove(logProvider);
            }
            var packageVariable = frameworkItem as PackageVariable;
            if (packageVariable != null)
            {
                return this.PackageVariables.Remove(packageVariable);
            }
            return false;
        }

        /// <summary>
        /// Uses reference comparison, so only the four list instances owned by this package count,
        /// not another package's lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollection(object collection)
        {
            if (collection == this.ConnectionManagers) return true;
            if (collection == this.Configurations) return true;
            if (collection == this.LogProviders) return true;
            if (collection == this.PackageVariables) return true;
            return false;
        }

        /// <summary>
        /// IsAssignableFrom lets derived types qualify; a null type yields false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static bool IsRootCollectionObjectType(Type type)
        {
            if (typeof(ConnectionManager).IsAssignableFrom(type)) return true;
            if (typeof(Configuration).IsAssignableFrom(type)) return true;
            if (typeof(LogProvider).IsAssignableFrom(type)) return true;
            if (typeof(PackageVariable).IsAssignableFrom(type)) return true;
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            return (this.GetRootCollectionName(frameworkItem) != null);
        }

        /// <summary>
        /// The is tests also match derived types; null and unrelated items fall through to null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            if (frameworkItem is ConnectionManager) return "ConnectionManagers";
            if (frameworkItem is Configuration) return "Configurations";
            if (frameworkItem is LogProvider) return "LogProviders";
            if (frameworkItem is PackageVariable) return "PackageVariables";
            return null;
        }

        /// <summary>
        /// Exact type equality only: unlike the item overload, a subclass of ConnectionManager
        /// returns null here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(Type type)
        {
            if (type == typeof(ConnectionManager)) return "ConnectionManagers";
            if (type == typeof(Configuration)) return "Configurations";
            if (type == typeof(LogProvider)) return "LogProviders";
            if (type == typeof(PackageVariable)) return "PackageVariables";
            return null;
        }

        /// <summary>
        /// Both arguments must match the same pair, with the element name in {namespace}LocalName
        /// form. "Configurations" with the DTS Configuration name yields Configuration, while
        /// "Configurations" with the LogProvider name yields null.
        /// </summary>
        public Type GetRootItemType(string collectionName, string elementName)
        {
            if (collectionName == "ConnectionManagers" && elementName == "{www.microsoft.com/SqlServer/Dts}ConnectionManager") return typeof(ConnectionManager);
            if (collectionName == "Configurations" && elementName == "{www.microsoft.com/SqlServer/Dts}Configuration") return typeof(Configuration);
            if (collectionName == "LogProviders" && elementName == "{www.microsoft.com/SqlServer/Dts}LogProvider") return typeof(LogProvider);
            if (collectionName == "PackageVariables" && elementName == "{www.microsoft.com/SqlServer/Dts}PackageVariable") return typeof(PackageVariable);

            return null;
        }

        /// <summary>
        /// Expanded XML name of the element that a package is written as.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string RootItemXsdName
        {
            get { return @"{www.microsoft.com/SqlServer/Dts}Executable"; }
        }

        /// <summary>
        /// Unknown names come back unchanged: "Package2008" resolves to
        /// "Ixvatro.Biml.SsisEmitter.Model.Package2008", while "Foo" stays "Foo". The lookup is
        /// case-sensitive, and a null name throws ArgumentNullException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
            string result;
            if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out result)) return result;

            return friendlyTypeName;
        }

        /// <summary>
        /// Returns the shared static dictionary itself, not a copy, so changes made through it
        /// affect ResolveFriendlyTypeName for every caller.
        /// </summary>
        public static Dictionary<string, string> GetFriendlyTypeNames()
        {
            return _friendlyTypeNameMapping;
        }

        /// <summary>
        /// Parses only when the context targets this exact instance; otherwise it returns without
        /// changing anything.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context)
        {
            if (context.FrameworkItem != this) return;

            this.Parse(context.XElement, context);
        }

        /// <summary>
        /// Static table from short type names to full type names, shared by all instances. Keys use
        /// the default case-sensitive comparer and must match exactly, spaces included for the
        /// multi-word keys.
        /// </summary>
        private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string> { { "Node", "Ixvatro.Biml.SsisEmitter.Model.AstNode" }, { "NamedItem", "Ixvatro.Biml.SsisEmitter.Model.NamedItem" }, { "PipelineProperty", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelineProperty" }, { "Connection", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Connection" }, { "Pipeline", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Pipeline" }, { "Path", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Path" }, { "PipelinePropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelinePropertyProvider" }, { "Component", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Component" }, { "InputOutputBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputBase" }, { "Output", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Output" }, { "Input", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Input" }, { "ColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ColumnBase" }, { "ExternalMetadataColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumn" }, { "InputOutputColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputColumnBase" }, { "OutputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.OutputColumn" }, { "InputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputColumn" }, { "DtsProperty", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.DtsProperty" }, { "VariableValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.VariableValue" }, { "ParameterValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ParameterValue" }, { "ExecutableReference", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ExecutableReference" }, { "SelectedLogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.SelectedLogProvider" }, { "ExternalMetadataColumns", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumns" }, { "PropertyExpression", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyExpression" }, { "PropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyProvider" }, { "Executable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable" }, { "Container", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container" }, { "Package", "Ixvatro.Biml.SsisEmitter.Model.Package" }, { "EventHandler", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler" }, { "Executable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2008" }, { "Container2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2008" }, { "Package2008", "Ixvatro.Biml.SsisEmitter.Model.Package2008" }, { "EventHandler2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2008" }, { "Executable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2012" }, { "Container2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2012" }, { "Package2012", "Ixvatro.Biml.SsisEmitter.Model.Package2012" }, { "EventHandler2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2012" }, { "Configuration", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration" }, { "Configuration2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2008" }, { "Configuration2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2012" }, { "ControlFlowBase", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ControlFlowBase" }, { "LogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider" }, { "LogProvider2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2008" }, { "LogProvider2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2012" }, { "ConnectionManager", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager" }, { "ConnectionManager2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2012" }, { "ConnectionManager2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2008" }, { "LoggingOptions", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions" }, { "LoggingOptions2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2008" }, { "LoggingOptions2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2012" }, { "PrecedenceConstraint", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint" }, { "PrecedenceConstraint2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2008" }, { "PrecedenceConstraint2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2012" }, { "Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable" }, { "Variable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2008" }, { "Variable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2012" }, { "ForEachVariableMapping", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping" }, { "ForEachVariableMapping2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2008" }, { "ForEachVariableMapping2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2012" }, { "Package Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable" }, { "PackageVariable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2008" }, { "PackageVariable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2012" }, { "Package Parameter", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageParameter" } };

        /// <summary>
        /// Each recognised DTS child element is turned into a typed child by its factory. The child
        /// takes its source file, mapping name and change-tracking flag from the context, is parsed
        /// in a sub-context, and only then is added to its list, so listeners see a fully parsed
        /// item. Unrecognised elements go to the base.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}Configuration"))
            {
                Configuration configuration = Configuration.CreateConfiguration(this, context.ContextParameter, child);
                configuration.BimlFile = context.BimlFile;
                configuration.XmlMapping.PropertyName = "Configurations";
                configuration.XmlMapping.FlowFile = context.BimlFile;
                configuration.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext configurationContext = context.CreateSubContext(child, configuration);
                configuration.ParseInto(configurationContext);
                Configurations.Add(configuration);
                return;
            }
            if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}ConnectionManager"))
            {
                // The factory returns IConnectionManager; the cast on add requires a
                // ConnectionManager and throws InvalidCastException for any other implementation.
                IConnectionManager connectionManager = ConnectionManager.CreateConnectionManager(this, context.ContextParameter, child);
                connectionManager.BimlFile = context.BimlFile;
                connectionManager.XmlMapping.PropertyName = "ConnectionManagers";
                connectionManager.XmlMapping.FlowFile = context.BimlFile;
                connectionManager.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext connectionManagerContext = context.CreateSubContext(child, connectionManager);
                connectionManager.ParseInto(connectionManagerContext);
                ConnectionManagers.Add((ConnectionManager)connectionManager);
                return;
            }
            if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}DesignTimeProperties"))
            {
                // Stores the element's text through the setter, then annotates the element with
                // this node and the property name so the markup can be traced back to its owner.
                DesignTimeProperties = child.Value;
                child.AddAnnotation(this);
                child.AddAnnotation("DesignTimeProperties");
                return;
            }
            if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}LogProvider"))
            {
                LogProvider logProvider = LogProvider.CreateLogProvider(this, context.ContextParameter, child);
                logProvider.BimlFile = context.BimlFile;
                logProvider.XmlMapping.PropertyName = "LogProviders";
                logProvider.XmlMapping.FlowFile = context.BimlFile;
                logProvider.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext logProviderContext = context.CreateSubContext(child, logProvider);
                logProvider.ParseInto(logProviderContext);
                LogProviders.Add(logProvider);
                return;
            }
            if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}PackageVariable"))
            {
                IPackageVariable packageVariable = PackageVariable.CreatePackageVariable(this, context.ContextParameter, child);
                packageVariable.BimlFile = context.BimlFile;
                packageVariable.XmlMapping.PropertyName = "PackageVariables";
                packageVariable.XmlMapping.FlowFile = context.BimlFile;
                packageVariable.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext packageVariableContext = context.CreateSubContext(child, packageVariable);
                packageVariable.ParseInto(packageVariableContext);
                PackageVariables.Add((PackageVariable)packageVariable);
                return;
            }
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Null default, which matches the element being left out of emitted markup.
        /// </summary>
        public static string DesignTimePropertiesDefaultValue
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Only DesignTimeProperties is answered here; any other name goes to Container2008's
        /// defaults.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            if (propertyName == "DesignTimeProperties")
            {
                return DesignTimePropertiesDefaultValue;
            }
            return Container2008.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Casts the boxed default. For DesignTimeProperties, T must accept null, because unboxing
        /// null to a value type throws NullReferenceException.
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Writes the opening tag and its attributes, and adds the default namespace only when
        /// asked; children are always written without it. With no child content the tag closes
        /// itself, so an empty parentless package at indent 0 gives one &lt;DTS:Executable ...
        /// /&gt; line. Otherwise children go one indent deeper and a closing tag follows.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            String name = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", name);
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(@" xmlns=""http://schemas.ixvatro.com/SsisEmitter.xsd""");
            }
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", name);
        }

        /// <summary>
        /// Writes base content first, then log providers, connection managers, configurations and
        /// package variables in list order, then the DesignTimeProperties element; the markup
        /// follows this order.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool shouldCloseNode = base.GetBimlChildFragment(builder, indentCount);
            {
                if (LogProviders.Count > 0)
                {
                    shouldCloseNode = true;
                    foreach (LogProvider item in LogProviders)
                    {
                        item.GetBimlFragment(builder, indentCount, false);
                    }
                }
                if (ConnectionManagers.Count > 0)
                {
                    shouldCloseNode = true;
                    foreach (ConnectionManager item in ConnectionManagers)
                    {
                        item.GetBimlFragment(builder, indentCount, false);
                    }
                }
                if (Configurations.Count > 0)
                {
                    shouldCloseNode = true;
                    foreach (Configuration item in Configurations)
                    {
                        item.GetBimlFragment(builder, indentCount, false);
                    }
                }
                if (PackageVariables.Count > 0)
                {
                    shouldCloseNode = true;
                    foreach (PackageVariable item in PackageVariables)
                    {
                        item.GetBimlFragment(builder, indentCount, false);
                    }
                }
                shouldCloseNode = true;
                if (DesignTimeProperties != null)
                {
                    // The stored text goes through UnencodedXml.EscapeXmlText before being placed
                    // between the tags.
                    builder.AppendLine(indentCount, "<DTS:DesignTimeProperties>{0}</DTS:DesignTimeProperties>", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlText((this.DesignTimeProperties == null) ? string.Empty : this.DesignTimeProperties.ToString()));
                }
            }
            return shouldCloseNode;
        }

        /// <summary>
        /// Has to agree with GetBimlChildFragment so the self-closing choice matches what is
        /// written: any non-empty list, any non-null DesignTimeProperties (even empty text), or
        /// base content requires a separate closing tag.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return LogProviders.Count > 0
                || ConnectionManagers.Count > 0
                || Configurations.Count > 0
                || PackageVariables.Count > 0
                || DesignTimeProperties != null
                || base.HasAnyBimlChildNodes();
        }
    }
}
