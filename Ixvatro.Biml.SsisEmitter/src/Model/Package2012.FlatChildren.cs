/*
 * Holds one part of a partial package class, the part that owns four ordered child lists (log
 * providers, connection managers, configurations, package variables) and a DesignTimeProperties
 * string on top of Container2012. Markup enters through ParseChild, which builds, parses and then
 * adds each DTS child. The list-change handlers tag each added child with its list name and pass
 * the event on. DuplicateInto, StructureEquals and the fragment writers walk the lists in one
 * fixed order, and id and default lookups go to static Package and Container2012 helpers. The
 * unsupported copy, merge and incremental-emission members reject null arguments before throwing
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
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
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Languages.Languages.DtsPipeline.Properties;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using System.Xml.XPath;
using Ixvatro.Utility.Evaluation;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml.Annotation;
using Ixvatro.Flow.FlowFramework.Attributes;
using Ixvatro.Biml.SsisEmitter;
using System.Collections.Specialized;

namespace Ixvatro.Biml.SsisEmitter.Model
{
    public partial class Package2012 : Container2012, IPackage
    {
        /// <summary>
        /// Backing list for log providers, created with this package as ParentItem when the
        /// constructor runs InitializeAstNode.
        /// </summary>
        private VulcanCollection<LogProvider> _logProviders;
        /// <summary>
        /// Maps DTS LogProvider child elements to this list; only a getter is offered, so the list
        /// object itself never changes after construction.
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
        /// Backing list for connection managers; ParseChild, AddRootNode and DuplicateInto all add
        /// to this one instance.
        /// </summary>
        private VulcanCollection<ConnectionManager> _connectionManagers;
        /// <summary>
        /// Maps DTS ConnectionManager child elements; insertion order is kept and drives emission
        /// and comparison order.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ConnectionManager", PropertyRole.Child, SchemaType.Element, true)]
        public VulcanCollection<ConnectionManager> ConnectionManagers
        {
            get
            {
                return _connectionManagers;
            }
        }

        /// <summary>
        /// Backing list for configurations, filled from DTS Configuration elements.
        /// </summary>
        private VulcanCollection<Configuration> _configurations;
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Configuration", PropertyRole.Child, SchemaType.Element, true)]
        public VulcanCollection<Configuration> Configurations
        {
            get
            {
                return _configurations;
            }
        }

        /// <summary>
        /// Backing list for package variables, filled from DTS PackageVariable elements.
        /// </summary>
        private VulcanCollection<PackageVariable> _packageVariables;
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PackageVariable", PropertyRole.Child, SchemaType.Element, true)]
        public VulcanCollection<PackageVariable> PackageVariables
        {
            get
            {
                return _packageVariables;
            }
        }

        /// <summary>
        /// Text of the DesignTimeProperties element; null means no such element is written.
        /// </summary>
        private string _designTimeProperties;
        /// <summary>
        /// Set when an accepted assignment changes the stored text; it is never cleared here.
        /// </summary>
        private bool _isDesignTimePropertiesExplicitlySet;
        /// <summary>
        /// Counts every assignment that gets past the read-only check, including ones that leave
        /// the value unchanged.
        /// </summary>
        private int _countSetDesignTimeProperties = 0;

        /// <summary>
        /// Bound to one DTS child element's CData content instead of a repeated element list.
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
                // A read-only node keeps its value and the call simply returns, unless
                // OverrideReadOnlyFrameworkItems is on globally.
                if (!(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)) return;

                _countSetDesignTimeProperties++;

                // When all change events are disabled, the text is stored unconditionally and
                // silently; only a real change raises the explicit-set flag.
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
                    // Equal text is ignored entirely. Changing null to "x" raises one
                    // notification, and a second "x" raises none.
                    if (_designTimeProperties != value)
                    {
                        var oldValue = _designTimeProperties;
                        _designTimeProperties = value;
                        _isDesignTimePropertiesExplicitlySet = true;
                        // The old value is captured before overwriting so that listeners receive
                        // both; the notification target is told after local listeners.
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
        /// Case-sensitive name dispatch for the five package-level properties; any other name,
        /// including ones nobody defines, is handled by the base.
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
        /// Calls the handler for the named list, then always passes the same event to the base as
        /// well. Only one handler can match a given name.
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
        /// For Add and Replace, each new item's XmlMapping.PropertyName is set to "LogProviders" so
        /// its markup mapping follows the list it joined. Every action is then reported locally and
        /// to the notification target if present.
        /// </summary>
        private void _logProviders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset events have no NewItems, so the action test is what keeps the loop from
            // running on null.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Items must implement IXObjectMappingProvider, or the cast throws
                // InvalidCastException.
                foreach (IFrameworkItem item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "LogProviders";
                }
            }

            VulcanOnCollectionPropertyChanged("LogProviders", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "LogProviders", e);
            }
        }

        /// <summary>
        /// Same tagging and forwarding as for log providers, using the name "ConnectionManagers".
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
        /// Same again for "Configurations".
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
        /// Same again for "PackageVariables".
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
        /// A null item is rejected with ArgumentNullException first; any other item still leads to
        /// NotImplementedException, so copying is never carried out.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            if (frameworkItem == null) throw new ArgumentNullException("frameworkItem");

            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>
        /// Same contract for merging: a null argument raises ArgumentNullException, and everything
        /// else raises NotImplementedException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            if (frameworkItem == null) throw new ArgumentNullException("frameworkItem");

            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Incremental emission for an action is not offered; a null action is reported as such
        /// before the general refusal.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            if (action == null) throw new ArgumentNullException("action");

            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// Same for a single property: a null name gives ArgumentNullException, and any name gives
        /// NotImplementedException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            if (propertyName == null) throw new ArgumentNullException("propertyName");

            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }


        /// <summary>
        /// Builds the symbol table and the four owned lists, each knowing its parent and property
        /// name. A second call would replace the lists and lose their contents.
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
        /// Returns a freshly built list: base nodes, then log providers, connection managers,
        /// configurations and package variables, each in list order. Example: one base node and two
        /// log providers give three entries. Lists that are null are passed over.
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
        /// With no parent, or no mapping property name, the package is written as DTS:Executable;
        /// otherwise the base decides the element name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return ParentItem == null || this.XmlMapping.PropertyName == null ? @"DTS:Executable" : base.GetSchemaLocalName();
        }

        /// <summary>
        /// The lists must exist before Package.PopulateDefaultValues sees this object, so
        /// InitializeAstNode runs first; the version argument selects the 2012 defaults.
        /// </summary>
        public Package2012(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeAstNode();
            Package.PopulateDefaultValues(this, Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2012);
        }

        /// <summary>
        /// Set in InitializeAstNode and used by Duplicate to build source-to-copy mappings.
        /// </summary>
        public SymbolTable SymbolTable { get; private set; }

        /// <summary>
        /// The package is its own scope: a new single-item list containing its ScopeBoundary.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        /// <summary>
        /// The overloads chain to the four-argument form, filling in the current ParentItem and an
        /// empty mapping where none is given.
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
        /// SymbolTable populates duplicateMapping with a copy for each source definition, this
        /// package included; the copies are then filled by DuplicateInto. A missing entry for this
        /// package makes the indexer throw KeyNotFoundException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Base state is copied before the type check, which throws ArgumentException for a null
        /// target or one that is not a Package2012 or a derived type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            if (targetItem == null || !typeof(Package2012).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");
            Package2012 target = (Package2012)targetItem;

            // Every child needs an entry in the mapping. Its copy joins the target list before
            // being filled, so the handler tags it, and the source order is preserved index for
            // index.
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

            // Assigned through the setter, so a read-only target keeps its own value and a change
            // raises notifications.
            target.DesignTimeProperties = DesignTimeProperties;
        }

        /// <summary>
        /// Creates an empty package under the given parent. The nested initializer sets two fields
        /// on the new instance's existing XmlMapping, and no children or values are copied.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new Package2012(parentItem)
            {
                XmlMapping = {
                   PropertyName = this.XmlMapping.PropertyName,
                   XmlElementName = this.XmlMapping.XmlElementName
                }
            };
        }

        /// <summary>
        /// Resolves parse paths. "Biml" returns the type, "Biml/PackageVariables" returns that
        /// property, "Biml/Name" or "Biml/X/Y" is passed to Container2012 as "Name" or "X/Y", and
        /// any path not starting with "Biml" returns null. Comparisons are ordinal; a null path
        /// throws NullReferenceException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            if (input.StartsWith("Biml/", StringComparison.Ordinal))
            {
                // Removes the "Biml/" prefix, leaving a path relative to the package.
                input = input.Substring(5);
            }
            else if (input == "Biml")
            {
                return typeof(Package2012);
            }
            else
            {
                return null;
            }
            // A remainder containing a slash cannot be a package property and goes straight to the
            // container.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                if (input == "LogProviders")
                {
                    return typeof(Package2012).GetProperty("LogProviders");
                }
                if (input == "ConnectionManagers")
                {
                    return typeof(Package2012).GetProperty("ConnectionManagers");
                }
                if (input == "Configurations")
                {
                    return typeof(Package2012).GetProperty("Configurations");
                }
                if (input == "PackageVariables")
                {
                    return typeof(Package2012).GetProperty("PackageVariables");
                }
                if (input == "DesignTimeProperties")
                {
                    return typeof(Package2012).GetProperty("DesignTimeProperties");
                }
            }
            return Container2012.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Always a new, empty list: no parent properties are reported.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>();
        }

        /// <summary>
        /// Null and values of other types are unequal; derived types still pass the cast.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            Package2012 that = value as Package2012;
            return that != null && StructureEquals(that);
        }

        /// <summary>
        /// Checks the base first, then for each list compares counts before items position by
        /// position, and finally compares DesignTimeProperties by value. The same children in a
        /// different order make the packages unequal.
        /// </summary>
        private bool StructureEquals(Package2012 value)
        {
            if (!base.StructureEquals(value)) return false;

            if (LogProviders.Count != value.LogProviders.Count) return false;

            for (int i = 0; i < LogProviders.Count; i++)
            {
                // An item pair passes if it is the same reference (two nulls included) or if the
                // left item's StructureEquals accepts the right; a null left against a non-null
                // right fails.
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

            // Value comparison of strings: null equals null, and null never equals text.
            if (DesignTimeProperties != value.DesignTimeProperties) return false;

            return true;
        }

        /// <summary>
        /// Constant display name, shared with the static accessor.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }
        public static string FriendlyTypeNameStatic { get { return "Package2012"; } }

        /// <summary>
        /// Collects base tuples, then each child's tuples in emission order; a null list is
        /// skipped.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var itemsReferenced = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            itemsReferenced.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            if (LogProviders != null)
            {
                foreach (LogProvider item in LogProviders)
                {
                    itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
                }
            }
            if (ConnectionManagers != null)
            {
                foreach (ConnectionManager item in ConnectionManagers)
                {
                    itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
                }
            }
            if (Configurations != null)
            {
                foreach (Configuration item in Configurations)
                {
                    itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
                }
            }
            if (PackageVariables != null)
            {
                foreach (PackageVariable item in PackageVariables)
                {
                    itemsReferenced.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
                }
            }
            return itemsReferenced;
        }
        /// <summary>
        /// Always returns typeof(IRootItem) for this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Type TierFilteredRootItemType
        {
            get
            {
                return typeof(IRootItem);
            }
        }

        /// <summary>
        /// The first matching type test wins, in the order connection manager, configuration, log
        /// provider, package variable. Null and other types are dropped without an error.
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
        /// Returns whatever the chosen list's Remove reports; false for items that are absent, of
        /// another type, or null.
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
        /// Object reference comparison against this package's own four lists; equal-looking lists
        /// from elsewhere do not count.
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
        /// IsAssignableFrom makes subclasses qualify, and a null type gives false.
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
        /// The is tests accept derived types; null or unrelated items produce null.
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
        /// Requires the exact type: a type derived from LogProvider, for instance, gives null here
        /// even though the item overload would match its instances.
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
        /// Collection name and expanded element name must both match the same pair. "LogProviders"
        /// with the DTS LogProvider name gives LogProvider, while the same element name under
        /// "Configurations" gives null.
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
        /// Names not in the table are returned as given: "Package2012" becomes
        /// "Ixvatro.Biml.SsisEmitter.Model.Package2012", and "Bar" stays "Bar". Case-sensitive, and
        /// null throws ArgumentNullException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
            string result;
            if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out result)) return result;

            return friendlyTypeName;
        }

        /// <summary>
        /// Hands out the shared static dictionary itself, so edits made through it change
        /// resolution for all callers.
        /// </summary>
        public static Dictionary<string, string> GetFriendlyTypeNames()
        {
            return _friendlyTypeNameMapping;
        }

        /// <summary>
        /// Does nothing unless the context's FrameworkItem is this very instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context)
        {
            if (context.FrameworkItem != this) return;

            this.Parse(context.XElement, context);
        }

        /// <summary>
        /// Shared static table from short names to full type names, using the default
        /// case-sensitive comparer. Keys with spaces need the space to match.
        /// </summary>
        private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string> { { "Node", "Ixvatro.Biml.SsisEmitter.Model.AstNode" }, { "NamedItem", "Ixvatro.Biml.SsisEmitter.Model.NamedItem" }, { "PipelineProperty", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelineProperty" }, { "Connection", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Connection" }, { "Pipeline", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Pipeline" }, { "Path", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Path" }, { "PipelinePropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.PipelinePropertyProvider" }, { "Component", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Component" }, { "InputOutputBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputBase" }, { "Output", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Output" }, { "Input", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.Input" }, { "ColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ColumnBase" }, { "ExternalMetadataColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumn" }, { "InputOutputColumnBase", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputColumnBase" }, { "OutputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.OutputColumn" }, { "InputColumn", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputColumn" }, { "DtsProperty", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.DtsProperty" }, { "VariableValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.VariableValue" }, { "ParameterValue", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ParameterValue" }, { "ExecutableReference", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ExecutableReference" }, { "SelectedLogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.SelectedLogProvider" }, { "ExternalMetadataColumns", "Ixvatro.Biml.SsisEmitter.Model.Dataflow.ExternalMetadataColumns" }, { "PropertyExpression", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyExpression" }, { "PropertyProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PropertyProvider" }, { "Executable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable" }, { "Container", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container" }, { "Package", "Ixvatro.Biml.SsisEmitter.Model.Package" }, { "EventHandler", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler" }, { "Executable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2008" }, { "Container2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2008" }, { "Package2008", "Ixvatro.Biml.SsisEmitter.Model.Package2008" }, { "EventHandler2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2008" }, { "Executable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Executable2012" }, { "Container2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2012" }, { "Package2012", "Ixvatro.Biml.SsisEmitter.Model.Package2012" }, { "EventHandler2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.EventHandler2012" }, { "Configuration", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration" }, { "Configuration2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2008" }, { "Configuration2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Configuration2012" }, { "ControlFlowBase", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ControlFlowBase" }, { "LogProvider", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider" }, { "LogProvider2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2008" }, { "LogProvider2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LogProvider2012" }, { "ConnectionManager", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager" }, { "ConnectionManager2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2012" }, { "ConnectionManager2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ConnectionManager2008" }, { "LoggingOptions", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions" }, { "LoggingOptions2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2008" }, { "LoggingOptions2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.LoggingOptions2012" }, { "PrecedenceConstraint", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint" }, { "PrecedenceConstraint2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2008" }, { "PrecedenceConstraint2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PrecedenceConstraint2012" }, { "Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable" }, { "Variable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2008" }, { "Variable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Variable2012" }, { "ForEachVariableMapping", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping" }, { "ForEachVariableMapping2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2008" }, { "ForEachVariableMapping2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ForEachVariableMapping2012" }, { "Package Variable", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable" }, { "PackageVariable2008", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2008" }, { "PackageVariable2012", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageVariable2012" }, { "Package Parameter", "Ixvatro.Biml.SsisEmitter.Model.ControlFlow.PackageParameter" } };

        /// <summary>
        /// Each recognised DTS element is built by its factory, given its source file, mapping name
        /// and change-tracking flag, parsed in its own sub-context, and only then added, so list
        /// listeners see a finished item. Other elements go to Container2012.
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
                // The factory's IConnectionManager result must be a ConnectionManager for the add
                // below, or the cast throws InvalidCastException.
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
                // this node and the property name to link the markup to its owner.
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
        /// Null default, matching an omitted element.
        /// </summary>
        public static string DesignTimePropertiesDefaultValue
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Any name other than DesignTimeProperties falls back to Container2012.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            if (propertyName == "DesignTimeProperties")
            {
                return DesignTimePropertiesDefaultValue;
            }
            return Container2012.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Unboxes or casts the default; for DesignTimeProperties T must be a type that can hold
        /// null, since unboxing null to a value type throws NullReferenceException.
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Opens the tag with its attributes and adds the default namespace only on request; nested
        /// children always omit it. If nothing is inside, the tag closes itself, so a bare
        /// parentless package at indent 0 becomes one &lt;DTS:Executable ... /&gt; line. Otherwise
        /// children are written one level deeper and a closing tag follows.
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
        /// Output order is base content, then log providers, connection managers, configurations,
        /// package variables, then DesignTimeProperties; the markup has this order.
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
                    // The text is passed through UnencodedXml.EscapeXmlText before it is placed
                    // between the tags.
                    builder.AppendLine(indentCount, "<DTS:DesignTimeProperties>{0}</DTS:DesignTimeProperties>", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlText((this.DesignTimeProperties == null) ? string.Empty : this.DesignTimeProperties.ToString()));
                }
            }
            return shouldCloseNode;
        }

        /// <summary>
        /// Must stay in step with GetBimlChildFragment: any non-empty list, any non-null
        /// DesignTimeProperties (even empty text), or base content prevents a self-closing tag.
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
