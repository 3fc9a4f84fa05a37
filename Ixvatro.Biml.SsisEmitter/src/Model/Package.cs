/*
 * Models a package node as an abstract base for two concrete subtypes, Package2008 and
 * Package2012, and CreatePackage chooses between them by version. The node holds four child
 * collections (log providers, connection managers, configurations and package variables) and a
 * DesignTimeProperties string. It parses them from XML elements, writes them back as Biml, and
 * reports changes to them through the framework's notification calls. Static helpers resolve names
 * to identifiers by scanning a package's collections for properties named "ObjectName", "DTSID"
 * and "CreationName". For Ssis2012 and later they fall back to the current project when the
 * package has no match. Copying, merging, incremental emission and every Duplicate overload throw
 * here, while DuplicateInto does the real work for subtypes.
 */
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using System.ComponentModel;
using System.Reflection;
using System;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Common;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Utility.Xml.Schemas;
using Ixvatro.Utility.Tools;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Utility.Files;
namespace Ixvatro.Biml.SsisEmitter.Model
{
   /// <summary>
   /// Abstract, so instances come only from subtypes such as those CreatePackage returns. The
   /// subtypes supply the instance lookups and path properties declared abstract below, while the
   /// static helpers run the same kinds of lookups against any IPackage.
   /// </summary>
   public abstract class Package : ControlFlow.Container, IPackage
	{

		/// <summary>
		/// Each collection is created once in InitializeAstNode with this package as ParentItem.
		/// Getters expose the collections but no setters, so callers can add and remove items but
		/// cannot swap in a different collection.
		/// </summary>
		private VulcanCollection<LogProvider> _logProviders;
		private VulcanCollection<ConnectionManager> _connectionManagers;
		private VulcanCollection<Configuration> _configurations;
		private VulcanCollection<PackageVariable> _packageVariables;
		/// <summary>
		/// Null by default, as DesignTimePropertiesDefaultValue shows. While it is null no
		/// DesignTimeProperties element is written, which differs from an empty string, where an
		/// empty element is written.
		/// </summary>
		private string _designTimeProperties;
		/// <summary>
		/// Becomes true only when an accepted setter call passes a value different from the current
		/// one. Setting the same value again leaves it as it was.
		/// </summary>
		private bool _isDesignTimePropertiesExplicitlySet;
		/// <summary>
		/// Counts every setter call that passes the read-only check, including calls that pass the
		/// current value. Calls rejected by that check are not counted.
		/// </summary>
		private int _countSetDesignTimeProperties;

        /// <summary>
        /// Instance counterparts of the static lookup helpers below, left to each concrete package
        /// to implement.
        /// </summary>
        public abstract bool LogProviderExists(string name);
        public abstract string GetLogProviderId(string name);
        public abstract bool ConnectionManagerExists(Context context, string name);
        public abstract string GetConnectionManagerId(Context context, AstNamedNode connectionNode);
        public abstract string GetConnectionManagerRefId(Context context, string name);
        public abstract string GetConnectionManagerId(Context context, string name);
        public abstract string GetConnectionManagerId(Context context, string name, string connectionType);
        /// <summary>
        /// Read-only here. GetPackagePath shows one way to build a path from PackageFolder and
        /// PackageFileName.
        /// </summary>
        public abstract string PackagePath { get; }
        public abstract string PackageFileName { get; set; }
        public abstract string PackageFolder { get; set; }
        public abstract string ProjectFileName { get; set; }

		/// <summary>
		/// The base constructor runs first, and InitializeAstNode then creates the four
		/// collections. After construction they are non-null for the life of the object.
		/// </summary>
		protected Package(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}

		public static IPackage CreatePackage(IFrameworkItem parentItem, Context context)
		{
			// Any version earlier than Ssis2012 gets Package2008, and Ssis2012 and every later
			// version get Package2012. The context is only read for its version and is not stored.
			if (context.SsisVersion < Languages.Biml.Platform.SsisVersion.Ssis2012)
				return new Package2008(parentItem);
			else
				return new Package2012(parentItem);
		}

        /// <summary>
        /// A linear scan that compares the "ObjectName" property with name using ordinal,
        /// case-sensitive string equality. First throws InvalidOperationException if a log provider
        /// has no "ObjectName" property. No project-level fallback is tried, so only the package's
        /// own providers count.
        /// </summary>
        public static bool LogProviderExists(IPackage package, string name)
        {
            foreach (LogProvider logProvider in package.LogProviders)
            {
                if (logProvider.Properties.First(item => item.Name == "ObjectName").Value == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the "DTSID" value of the first log provider whose "ObjectName" equals name, and
        /// string.Empty when none matches. If two providers share a name, the earlier one in the
        /// collection wins.
        /// </summary>
        public static string GetLogProviderId(IPackage package, string name)
        {
            foreach (LogProvider logProvider in package.LogProviders)
            {
                if (logProvider.Properties.First(item => item.Name == "ObjectName").Value == name)
                    return logProvider.Properties.First(item => item.Name == "DTSID").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Package-level managers are searched first. The current project is asked only when none
        /// of them matches and the version is Ssis2012 or later. For example, a name defined only
        /// at project level gives true for a 2012 context and false for a 2008 context.
        /// </summary>
        public static bool ConnectionManagerExists(Context context, IPackage package, string name)
		{
            foreach (ConnectionManager cm in package.ConnectionManagers)
            {
                if (cm.Properties.First(item => item.Name == "ObjectName").Value == name)
                    return true;
            }

			if (context.SsisVersion >= Languages.Biml.Platform.SsisVersion.Ssis2012)
				return context.CurrentSsisProject.ConnectionManagerExists(name);
			else
				return false;
        }

        /// <summary>
        /// A null node yields string.Empty. Otherwise only the node's Name is used, and the name
        /// overload resolves it, including that overload's project fallback.
        /// </summary>
        public static string GetConnectionManagerId(Context context, IPackage package, AstNamedNode connectionNode)
        {
            if (connectionNode == null)
                return string.Empty;

            return GetConnectionManagerId(context, package, connectionNode.Name);
        }

		/// <summary>
		/// Uses the same search order as GetConnectionManagerId but returns RefId instead of the
		/// "DTSID" property. A project manager is used only when GetConnectionManager returns
		/// non-null, and string.Empty covers every remaining case.
		/// </summary>
		public static string GetConnectionManagerRefId(Context context, IPackage package, string name)
		{
            foreach (ConnectionManager cm in package.ConnectionManagers)
            {
                if (cm.Properties.First(item => item.Name == "ObjectName").Value == name)
                    return cm.RefId;
            }

			if (context.SsisVersion >= Languages.Biml.Platform.SsisVersion.Ssis2012)
			{
				IConnectionManager connectionManager = context.CurrentSsisProject.GetConnectionManager(name);

				if (connectionManager != null)
					return connectionManager.RefId;
			}

            return string.Empty;
		}

        /// <summary>
        /// Returns the "DTSID" of the first package-level manager whose "ObjectName" matches.
        /// Failing that, for Ssis2012 or later it returns the "DTSID" of the project-level manager
        /// with that name. Otherwise it returns string.Empty. A project manager found here must
        /// carry a "DTSID" property, or First throws.
        /// </summary>
        public static string GetConnectionManagerId(Context context, IPackage package, string name)
        {
            foreach (ConnectionManager cm in package.ConnectionManagers)
            {
                if (cm.Properties.First(item => item.Name == "ObjectName").Value == name)
                    return cm.Properties.First(item => item.Name == "DTSID").Value;
            }

            if (context.SsisVersion >= Languages.Biml.Platform.SsisVersion.Ssis2012)
            {
                IConnectionManager connectionManager = context.CurrentSsisProject.GetConnectionManager(name);

                if (connectionManager != null)
                    return connectionManager.Properties.First(item => item.Name == "DTSID").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// A package-level match needs cm.Name to equal name and the "CreationName" property to
        /// equal connectionType. A name match with a different type is skipped and the search goes
        /// on. The project-level fallback matches on name alone, so for Ssis2012 or later a project
        /// manager named name is returned whatever its type.
        /// </summary>
        public static string GetConnectionManagerId(Context context, IPackage package, string name, string connectionType)
        {
            foreach (ConnectionManager cm in package.ConnectionManagers)
            {
                if (cm.Name == name)
                {
                    if (cm.Properties.First(item => item.Name == "CreationName").Value == connectionType)
                    {
                        return cm.Properties.First(item => item.Name == "DTSID").Value;
                    }
                }
            }

            if (context.SsisVersion >= Languages.Biml.Platform.SsisVersion.Ssis2012)
            {
                IConnectionManager connectionManager = context.CurrentSsisProject.GetConnectionManager(name);

                if (connectionManager != null)
                    return connectionManager.Properties.First(item => item.Name == "DTSID").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Path.Combine returns the file name by itself when PackageFileName is rooted. Otherwise
        /// it joins the two with the platform separator, so folder "out" and file "p.dtsx" give
        /// "out\p.dtsx" on Windows.
        /// </summary>
        public static string GetPackagePath(IPackage package)
        {
            return Path.Combine(package.PackageFolder, package.PackageFileName);
        }

        /// <summary>
        /// A constant: every package reports the same RefId text.
        /// </summary>
        public static string GetRefId
        {
            get { return "Package"; }
        }

        /// <summary>
        /// Fills the package's DefaultValues with fixed entries. Integer values are formatted with
        /// InvariantCulture so the text does not depend on the machine's locale. Boolean values go
        /// through Utility.ConvertValue with the version, so their text can differ between SSIS
        /// versions. ProtectionLevel and CheckpointUsage hold the integer values of the named enum
        /// members.
        /// </summary>
        public static void PopulateDefaultValues(IPackage package, SsisVersion ssisVersion)
        {
            package.DefaultValues.Add("VersionComments", string.Empty);
            package.DefaultValues.Add("ProtectionLevel", ((int)(SsisProtectionLevel.EncryptSensitiveWithUserKey)).ToString(CultureInfo.InvariantCulture));
            package.DefaultValues.Add("MaxConcurrentExecutables", "-1");
            package.DefaultValues.Add("PackagePriorityClass", 0.ToString(CultureInfo.InvariantCulture));
            package.DefaultValues.Add("VersionMajor", "1");
            package.DefaultValues.Add("VersionMinor", "0");
            package.DefaultValues.Add("EnableConfig", Utility.ConvertValue(false, ssisVersion));
            package.DefaultValues.Add("PackageType", "0");
            package.DefaultValues.Add("CheckpointFileName", string.Empty);
            package.DefaultValues.Add("SaveCheckpoints", Utility.ConvertValue(false, ssisVersion));
            package.DefaultValues.Add("CheckpointUsage", ((int)SsisCheckpointUsage.Never).ToString(CultureInfo.InvariantCulture));
            package.DefaultValues.Add("SuppressConfigurationWarnings", Utility.ConvertValue(false, ssisVersion));
        }
		/// <summary>
		/// Each binding attribute maps a property to its namespace-qualified element name. The four
		/// collections are bound as tags that are always emitted, and DesignTimeProperties is bound
		/// as text that is not.
		/// </summary>
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}LogProvider", PropertyRole.Subordinate, SchemaType.Tag, alwaysEmit: true)]
		public VulcanCollection<LogProvider> LogProviders
		{
			get
			{
				return _logProviders;
			}
		}

		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ConnectionManager", PropertyRole.Subordinate, SchemaType.Tag, alwaysEmit: true)]
		public virtual VulcanCollection<ConnectionManager> ConnectionManagers
		{
			get
			{
				return _connectionManagers;
			}
		}

		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Configuration", PropertyRole.Subordinate, SchemaType.Tag, alwaysEmit: true)]
		public VulcanCollection<Configuration> Configurations
		{
			get
			{
				return _configurations;
			}
		}

		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PackageVariable", PropertyRole.Subordinate, SchemaType.Tag, alwaysEmit: true)]
		public VulcanCollection<PackageVariable> PackageVariables
		{
			get
			{
				return _packageVariables;
			}
		}

		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DesignTimeProperties", PropertyRole.Subordinate, SchemaType.Text, alwaysEmit: false)]
		public string DesignTimeProperties
		{
			get
			{
				return _designTimeProperties;
			}
			// Writes are dropped silently when the node is read-only, unless
			// OverrideReadOnlyFrameworkItems is set. With DisableAllChangedEventInfrastructure
			// set, the value is stored without raising events. Otherwise events fire only on a
			// real change: first VulcanOnPropertyChanged with the old and new values, then
			// PropertyChangeNotificationTarget if one is attached.
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetDesignTimeProperties++;
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						// In this branch the field is assigned even when the value is equal, but
						// the explicit-set flag still flips only on a change.
						if (_designTimeProperties != value)
							_isDesignTimePropertiesExplicitlySet = true;
						_designTimeProperties = value;
					}
					else
					{
						if (_designTimeProperties != value)
						{
							// The old value is captured before assignment so that the change event
							// can report both the old and the new value.
							var originalValue = _designTimeProperties;
							_designTimeProperties = value;
							_isDesignTimePropertiesExplicitlySet = true;
							VulcanOnPropertyChanged("DesignTimeProperties", originalValue, _designTimeProperties);
							if (PropertyChangeNotificationTarget != null)
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DesignTimeProperties"));
						}
					}
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			if (propertyName == "LogProviders")
				return LogProviders;
			if (propertyName == "ConnectionManagers")
				return ConnectionManagers;
			if (propertyName == "Configurations")
				return Configurations;
			if (propertyName == "PackageVariables")
				return PackageVariables;
			if (propertyName == "DesignTimeProperties")
				return DesignTimeProperties;
			return base.GetPropertyValue(propertyName);
		}

        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (propertyName == "LogProviders")
				_logProviders_CollectionChanged(sender, e);
			if (propertyName == "ConnectionManagers")
				_connectionManagers_CollectionChanged(sender, e);
			if (propertyName == "Configurations")
				_configurations_CollectionChanged(sender, e);
			if (propertyName == "PackageVariables")
				_packageVariables_CollectionChanged(sender, e);
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

		/// <summary>
		/// For Add and Replace, each new item gets this collection's property name in its
		/// XmlMapping. Remove, Move and Reset skip that step but still raise the change. The change
		/// is reported first to VulcanOnCollectionPropertyChanged, then to
		/// PropertyChangeNotificationTarget if one is set.
		/// </summary>
		private void _logProviders_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (LogProvider item in e.NewItems)
				{
					item.XmlMapping.PropertyName = "LogProviders";
				}
			}
			VulcanOnCollectionPropertyChanged("LogProviders", e);
			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "LogProviders", e);
		}

		/// <summary>
		/// Follows the same steps as the log provider handler, tagging items with
		/// "ConnectionManagers".
		/// </summary>
		private void _connectionManagers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (ConnectionManager item in e.NewItems)
				{
					item.XmlMapping.PropertyName = "ConnectionManagers";
				}
			}
			VulcanOnCollectionPropertyChanged("ConnectionManagers", e);
			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ConnectionManagers", e);
		}

		/// <summary>
		/// Follows the same steps as the log provider handler, tagging items with "Configurations".
		/// </summary>
		private void _configurations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (Configuration item in e.NewItems)
				{
					item.XmlMapping.PropertyName = "Configurations";
				}
			}
			VulcanOnCollectionPropertyChanged("Configurations", e);
			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Configurations", e);
		}

		/// <summary>
		/// Follows the same steps as the log provider handler, tagging items with
		/// "PackageVariables".
		/// </summary>
		private void _packageVariables_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (PackageVariable item in e.NewItems)
				{
					item.XmlMapping.PropertyName = "PackageVariables";
				}
			}
			VulcanOnCollectionPropertyChanged("PackageVariables", e);
			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PackageVariables", e);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}
		/// <summary>
		/// Each collection records this package as ParentItem and its own property name. These are
		/// the same strings that GetPropertyValue, NotifyCollectionPropertyChanged and the
		/// XmlMapping tags use, so renaming one means renaming all of them.
		/// </summary>
		private void InitializeAstNode()
		{
			_logProviders = new VulcanCollection<LogProvider>{ParentItem = this, PropertyName = "LogProviders"};
			_connectionManagers = new VulcanCollection<ConnectionManager>{ParentItem = this, PropertyName = "ConnectionManagers"};
			_configurations = new VulcanCollection<Configuration>{ParentItem = this, PropertyName = "Configurations"};
			_packageVariables = new VulcanCollection<PackageVariable>{ParentItem = this, PropertyName = "PackageVariables"};

		}
		/// <summary>
		/// Base nodes come first, followed by items in this order: log providers, connection
		/// managers, configurations, package variables. DesignTimeProperties is a plain string, not
		/// a node, so it is not included. Each null check skips its collection before
		/// InitializeAstNode has assigned it.
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			var returnItems = new VulcanCollection<IFrameworkItem>();
			returnItems.AddRange(base.DefinedAstNodes());
			if (_logProviders != null)
			{
				foreach (var item in _logProviders)
				{
					returnItems.Add(item);
				}
			}
			if (_connectionManagers != null)
			{
				foreach (var item in _connectionManagers)
				{
					returnItems.Add(item);
				}
			}
			if (_configurations != null)
			{
				foreach (var item in _configurations)
				{
					returnItems.Add(item);
				}
			}
			if (_packageVariables != null)
			{
				foreach (var item in _packageVariables)
				{
					returnItems.Add(item);
				}
			}
			return returnItems;
		}

		/// <summary>
		/// Returns a new one-item list holding only this package's ScopeBoundary on each call,
		/// without calling the base.
		/// </summary>
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary>{ScopeBoundary};
		}
		/// <summary>
		/// Every Duplicate overload and DuplicateHusk throw NotSupportedException here, so a
		/// concrete subtype must override them.
		/// </summary>
		public override IFrameworkItem Duplicate()
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			// Rejects a null target, or one not derived from Package, with ArgumentException.
			if (targetItem == null || !typeof(Package).IsAssignableFrom(targetItem.GetType()))
			{
				throw new System.ArgumentException("Provided target node is not of the correct type.");
			}
			var typedTarget = (Package)targetItem;
			foreach (var item in LogProviders)
			{
				var duplicatedItem = (LogProvider)duplicateMapping[item];
				typedTarget.LogProviders.Add(duplicatedItem);
				item.DuplicateInto(duplicatedItem, duplicateMapping);
			}
			foreach (var item in ConnectionManagers)
			{
				var duplicatedItem = (ConnectionManager)duplicateMapping[item];
				typedTarget.ConnectionManagers.Add(duplicatedItem);
				item.DuplicateInto(duplicatedItem, duplicateMapping);
			}
			foreach (var item in Configurations)
			{
				var duplicatedItem = (Configuration)duplicateMapping[item];
				typedTarget.Configurations.Add(duplicatedItem);
				item.DuplicateInto(duplicatedItem, duplicateMapping);
			}
			foreach (var item in PackageVariables)
			{
				var duplicatedItem = (PackageVariable)duplicateMapping[item];
				typedTarget.PackageVariables.Add(duplicatedItem);
				item.DuplicateInto(duplicatedItem, duplicateMapping);
			}
			typedTarget.DesignTimeProperties = DesignTimeProperties;
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			if (input.IndexOf("/", StringComparison.Ordinal) < 0)
			{
				if (input == "LogProviders")
					return typeof(Package).GetProperty("LogProviders");
				if (input == "ConnectionManagers")
					return typeof(Package).GetProperty("ConnectionManagers");
				if (input == "Configurations")
					return typeof(Package).GetProperty("Configurations");
				if (input == "PackageVariables")
					return typeof(Package).GetProperty("PackageVariables");
				if (input == "{www.microsoft.com/SqlServer/Dts}DesignTimeProperties")
					return typeof(Package).GetProperty("DesignTimeProperties");
			}
			return ControlFlow.Container.GetReflectionInfoFromXmlParsePath(input);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			return new List<PropertyInfo>();
		}
		/// <summary>
		/// A null value or any value that is not a Package compares unequal.
		/// </summary>
		public override bool StructureEquals(object value)
		{
			var typedValue = value as Package;
			return typedValue != null && StructureEquals(typedValue);
		}

		/// <summary>
		/// Compares base structure first, then each collection by count and by position, then
		/// DesignTimeProperties by string equality. Items at the same index that are the same
		/// reference match without further checks. Otherwise a null item on this side fails, and a
		/// non-null one is compared through AstNode.StructureEquals. Order matters: [A, B] and [B,
		/// A] are unequal even when the items themselves are identical.
		/// </summary>
		bool StructureEquals(Package value)
		{
			if (!base.StructureEquals(value))
				return false;
            if (LogProviders.Count != value.LogProviders.Count)
                return false;
            for (int i = 0; i < LogProviders.Count; i++)
            {
                if (!object.ReferenceEquals(LogProviders[i], value.LogProviders[i]))
                {
                    if (LogProviders[i] == null || !((AstNode)LogProviders[i]).StructureEquals(value.LogProviders[i]))
                        return false;
                }
            }
            if (ConnectionManagers.Count != value.ConnectionManagers.Count)
                return false;
            for (int i = 0; i < ConnectionManagers.Count; i++)
            {
                if (!object.ReferenceEquals(ConnectionManagers[i], value.ConnectionManagers[i]))
                {
                    if (ConnectionManagers[i] == null || !((AstNode)ConnectionManagers[i]).StructureEquals(value.ConnectionManagers[i]))
                        return false;
                }
            }
            if (Configurations.Count != value.Configurations.Count)
                return false;
            for (int i = 0; i < Configurations.Count; i++)
            {
                if (!object.ReferenceEquals(Configurations[i], value.Configurations[i]))
                {
                    if (Configurations[i] == null || !((AstNode)Configurations[i]).StructureEquals(value.Configurations[i]))
                        return false;
                }
            }
            if (PackageVariables.Count != value.PackageVariables.Count)
                return false;
            for (int i = 0; i < PackageVariables.Count; i++)
            {
                if (!object.ReferenceEquals(PackageVariables[i], value.PackageVariables[i]))
                {
                    if (PackageVariables[i] == null || !((AstNode)PackageVariables[i]).StructureEquals(value.PackageVariables[i]))
                        return false;
                }
            }
            if (DesignTimeProperties != value.DesignTimeProperties)
                return false;
			return true;
		}
		/// <summary>
		/// FriendlyTypeName returns this same static value for every instance.
		/// </summary>
		public static string FriendlyTypeNameStatic
		{
			get { return "Package"; }
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public override string FriendlyTypeName
		{
			get { return FriendlyTypeNameStatic; }
		}
		/// <summary>
		/// Gathers references from the base, then from every item of the four collections, in the
		/// same order DefinedAstNodes uses. DesignTimeProperties adds nothing because it is a
		/// string.
		/// </summary>
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			var returnItems = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
			returnItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
			foreach (var item in LogProviders)
			{
				returnItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}
			foreach (var item in ConnectionManagers)
			{
				returnItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}
			foreach (var item in Configurations)
			{
				returnItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}
			foreach (var item in PackageVariables)
			{
				returnItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}
			return returnItems;
		}
		/// <summary>
		/// Chooses a branch by exact qualified element name. A collection child is created through
		/// its type's factory and given the Biml file, its XmlMapping and the change-tracking
		/// setting. It is then parsed in a sub-context and only then added, so the
		/// collection-changed handler receives an item that is already parsed. Elements matching
		/// none of the five names go to the base.
		/// </summary>
		protected override void ParseChild(XElement child, ParserContext context)
		{
			if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}Configuration"))
			{
				// The factory result is cast to Configuration, so a factory returning any other
				// type throws InvalidCastException.
				var parsedChild = (Configuration)Configuration.CreateConfiguration(this, context.ContextParameter, child);
				parsedChild.BimlFile = context.BimlFile;
				parsedChild.XmlMapping.PropertyName = "Configurations";
				parsedChild.XmlMapping.FlowFile = context.BimlFile;
				parsedChild.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
				var subContext = context.CreateSubContext(child, parsedChild);
				parsedChild.ParseInto(subContext);
				Configurations.Add((Configuration)parsedChild);
				return;
			}
			if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}ConnectionManager"))
			{
				var parsedChild = (IConnectionManager)ConnectionManager.CreateConnectionManager(this, context.ContextParameter, child);
				parsedChild.BimlFile = context.BimlFile;
				parsedChild.XmlMapping.PropertyName = "ConnectionManagers";
				parsedChild.XmlMapping.FlowFile = context.BimlFile;
				parsedChild.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
				var subContext = context.CreateSubContext(child, parsedChild);
				parsedChild.ParseInto(subContext);
				ConnectionManagers.Add((ConnectionManager)parsedChild);
				return;
			}
			// The element's text goes through the setter, so the read-only check applies. The
			// element then gets two annotations: this package and the property name.
			if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}DesignTimeProperties"))
			{
				DesignTimeProperties = child.Value;
				child.AddAnnotation(this);
				child.AddAnnotation("DesignTimeProperties");
				return;
			}


			if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}LogProvider"))
			{
				var parsedChild = (LogProvider)LogProvider.CreateLogProvider(this, context.ContextParameter, child);
				parsedChild.BimlFile = context.BimlFile;
				parsedChild.XmlMapping.PropertyName = "LogProviders";
				parsedChild.XmlMapping.FlowFile = context.BimlFile;
				parsedChild.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
				var subContext = context.CreateSubContext(child, parsedChild);
				parsedChild.ParseInto(subContext);
				LogProviders.Add(parsedChild);
				return;
			}
			if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}PackageVariable"))
			{
				var parsedChild = (IPackageVariable)PackageVariable.CreatePackageVariable(this, context.ContextParameter, child);
				parsedChild.BimlFile = context.BimlFile;
				parsedChild.XmlMapping.PropertyName = "PackageVariables";
				parsedChild.XmlMapping.FlowFile = context.BimlFile;
				parsedChild.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
				var subContext = context.CreateSubContext(child, parsedChild);
				parsedChild.ParseInto(subContext);
				PackageVariables.Add((PackageVariable)parsedChild);
				return;
			}
			base.ParseChild(child, context);
		}
		/// <summary>
		/// Null, which keeps the DesignTimeProperties element out of the output until a value is
		/// set.
		/// </summary>
		public static string DesignTimePropertiesDefaultValue
		{
			get { return null; }
		}
		/// <summary>
		/// Only DesignTimeProperties has a default declared here, and every other name is answered
		/// by Container.
		/// </summary>
		public static object GetDefaultValue(string propertyName)
		{
			if (propertyName == "DesignTimeProperties")
				return DesignTimePropertiesDefaultValue;
			return ControlFlow.Container.GetDefaultValue(propertyName);
		}
		/// <summary>
		/// Casts the boxed default to T. For DesignTimeProperties with a value-type T, casting null
		/// throws NullReferenceException.
		/// </summary>
		public new static T GetDefaultValue<T>(string propertyName)
		{
			return (T)(GetDefaultValue(propertyName));
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var elementName = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", elementName);
			GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace)
			{
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
			}
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", elementName);
		}
		/// <summary>
		/// Emits base children first, then the four collections in order, then
		/// DesignTimeProperties. Items are written at the indent passed in, which GetBimlFragment
		/// has already raised by one.
		/// </summary>
		protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
			bool hasProperties = base.GetBimlChildFragment(builder, indentCount);
			if (LogProviders.Count > 0)
			{
				hasProperties = true;
				foreach (var item in LogProviders)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}
			if (ConnectionManagers.Count > 0)
			{
				hasProperties = true;
				foreach (var item in ConnectionManagers)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}
			if (Configurations.Count > 0)
			{
				hasProperties = true;
				foreach (var item in Configurations)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}
			if (PackageVariables.Count > 0)
			{
				hasProperties = true;
				foreach (var item in PackageVariables)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}
			{
				hasProperties = true;
				// A null value writes nothing, but an empty string writes an empty element. The
				// text is XML-escaped, so for example "a<b" is written as "a&lt;b".
				if (DesignTimeProperties != null)
					builder.AppendLine(indentCount, "<DTS:DesignTimeProperties>{0}</DTS:DesignTimeProperties>", UnencodedXml.EscapeXmlText(DesignTimeProperties == null ? String.Empty : DesignTimeProperties.ToString()));
			}
			return hasProperties;
		}
		/// <summary>
		/// GetBimlFragment uses this to choose between a self-closing tag and a full element, so it
		/// checks the same sources GetBimlChildFragment writes, plus the base. If it returned false
		/// while children exist, the element would close early and the children would not be
		/// written.
		/// </summary>
		protected override bool HasAnyBimlChildNodes()
		{
			return LogProviders.Count > 0 || ConnectionManagers.Count > 0 || Configurations.Count > 0 || PackageVariables.Count > 0 || DesignTimeProperties != null || base.HasAnyBimlChildNodes();
		}
		/// <summary>
		/// An explicit IFrameworkItem implementation that forwards to the base class method, so
		/// calls made through the interface reach it.
		/// </summary>
		void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			base.ForceNotifyPropertyChanged(propertyName);
		}
	}
}
