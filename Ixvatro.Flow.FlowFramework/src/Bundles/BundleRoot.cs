/*
 * Represents the root node of a bundle document as an AST framework item and keeps it in step with
 * the XML it was parsed from. The root owns three child lists: file entries, extension point
 * categories and setting categories. It also holds eight scalar attributes. Parse sends attributes
 * and wrapper elements to typed properties and new child items. Setters and collection-changed
 * handlers then keep symbols up to date and raise change events, which EmitXmlForAction and
 * EmitXmlForProperty turn into small edits of the mapped XElement. GetBimlFragment and GetJson
 * regenerate whole output, and MergeFrom, CopyFrom and Duplicate rebuild one root from another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Text;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Files;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
	/// <summary>
	/// Almost every member dispatches on property and element names written as string literals.
	/// Renaming a property or an element therefore means updating GetPropertyValue, the emit
	/// dispatchers, the merge code, the parser, the reflection path lookup and the JSON writer
	/// together with its AstXNameBinding.
	/// </summary>
	public class BundleRoot : NamedBundleItem, IRootItem, ISymbolTableProvider, IFrameworkItem
	{
	
		/// <summary>
		/// Backing lists for the three child collections. InitializeAstNode creates each one with
		/// ParentItem set to this root and PropertyName set to the matching property name. The
		/// getters hand out these same instances, so callers edit them in place and can never swap
		/// in a different list.
		/// </summary>
		private VulcanCollection<BundleFileEntry> _files;
		private VulcanCollection<BundleExtensionPointCategory> _extensionPointCategories;
		/// <summary>
		/// Starts as the empty Guid. GetJson and GetBimlAttributeFragment treat that value as the
		/// unset default and leave it out.
		/// </summary>
		private System.Guid _guid;
		/// <summary>
		/// Each _is...ExplicitlySet flag becomes true only when a setter actually changes the
		/// value. The matching _EmitSingletonXml method writes its XML attribute only while the
		/// flag is true. Values assigned directly to the fields in InitializeAstNode leave every
		/// flag false. No code shown here ever resets a flag to false.
		/// </summary>
		private bool _isGuidExplicitlySet;
		/// <summary>
		/// Each _countSet... counter goes up on every setter call that passes the read-only check.
		/// Calls that pass the current value are counted too, so the counter counts accepted set
		/// attempts rather than changes.
		/// </summary>
		private int _countSetGuid;
		private VulcanCollection<BundleSettingCategory> _settingCategories;
		private string _metadataModelName;
		private bool _isMetadataModelNameExplicitlySet;
		private int _countSetMetadataModelName;
		private string _metadataInstanceName;
		private bool _isMetadataInstanceNameExplicitlySet;
		private int _countSetMetadataInstanceName;
		private string _mainLogo;
		private bool _isMainLogoExplicitlySet;
		private int _countSetMainLogo;
		/// <summary>
		/// The four version fields start at 5, 0, 0 and 0 in InitializeAstNode. GetJson and
		/// GetBimlAttributeFragment treat those same numbers as defaults and leave them out, and
		/// the ...DefaultValue properties near the end report them.
		/// </summary>
		private int _versionMajor;
		private bool _isVersionMajorExplicitlySet;
		private int _countSetVersionMajor;
		private int _versionMinor;
		private bool _isVersionMinorExplicitlySet;
		private int _countSetVersionMinor;
		private int _versionBuild;
		private bool _isVersionBuildExplicitlySet;
		private int _countSetVersionBuild;
		private int _versionRevision;
		private bool _isVersionRevisionExplicitlySet;
		private int _countSetVersionRevision;
		#region Constructors

		/// <summary>
		/// The base constructor runs first with the given parent. InitializeAstNode must then run
		/// before any property is used, because the collection getters return fields that stay null
		/// until it has run.
		/// </summary>
		public BundleRoot(IFrameworkItem parentItem) : base(parentItem)
		{
			Items = new VulcanCollection<IFrameworkItem>();
			InitializeAstNode();
		}

		#endregion

		public VulcanCollection<IFrameworkItem> Items { get; private set; }
		public BundleFile BundleFile { get; set; }
		public IBuildSettings BuildSettings { get; set; }
				/// <summary>
		/// Gets a list of type <see cref="BundleFileEntry" /> describing the child elements of the 'Files' node in the language XML tree.
		/// </summary>
		[AstXNameBinding("File", PropertyRole.Definition, SchemaType.Child, true)]
		public VulcanCollection<BundleFileEntry> Files { get  { return _files; } }
		/// <summary>
		/// Gets a list of type <see cref="BundleExtensionPointCategory" /> describing the child elements of the 'ExtensionPointCategories' node in the language XML tree.
		/// </summary>
		[AstXNameBinding("Category", PropertyRole.Definition, SchemaType.Child, true)]
		public VulcanCollection<BundleExtensionPointCategory> ExtensionPointCategories { get  { return _extensionPointCategories; } }
		/// <summary>
		/// Gets or sets the value of the _guid field.
		/// </summary>
		[AstXNameBinding("Guid", PropertyRole.Definition, SchemaType.Attribute, false)]
		public System.Guid Guid
		{
			get { return _guid; }
			set 
			{
				// A write is accepted only when the global override flag is on or this node is not
				// read-only. Otherwise the call returns silently and leaves the value, the
				// explicitly-set flag and the counter untouched. Every setter in this class
				// applies the same guard.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetGuid++;

					// With the change-event infrastructure disabled, the value is always stored
					// and no event is raised. The explicitly-set flag still turns true when the
					// new value differs, so XML emission later treats the property as set.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_guid != value)
						{
							_isGuidExplicitlySet = true;
						}
						_guid = value;
					}
					else
					{
						// In the normal path, an unchanged value is a no-op apart from the
						// counter. On a change, the field is written before
						// VulcanOnPropertyChanged receives the old and new values, so a handler
						// that reads Guid already sees the new value. The notification target,
						// when one is attached, is told afterwards with a plain
						// PropertyChangedEventArgs.
						if (_guid != value)
						{
							System.Guid oldValue = _guid;
							_guid = value;
							_isGuidExplicitlySet = true;

							VulcanOnPropertyChanged("Guid", oldValue, _guid);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Guid"));
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Gets a list of type <see cref="BundleSettingCategory" /> describing the child elements of the 'SettingCategories' node in the language XML tree.
		/// </summary>
		[AstXNameBinding("Category", PropertyRole.Definition, SchemaType.Child, true)]
		public VulcanCollection<BundleSettingCategory> SettingCategories { get  { return _settingCategories; } }
		/// <summary>
		/// Gets or sets the value of the _metadataModelName field.
		/// </summary>
		[AstXNameBinding("MetadataModelName", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string MetadataModelName
		{
			get { return _metadataModelName; }
			set 
			{
				// Uses the same guard and two-mode logic as the Guid setter. Strings are compared
				// with !=, which compares by value, so assigning an equal string instance counts
				// as no change, while null and the empty string count as different.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetMetadataModelName++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_metadataModelName != value)
						{
							_isMetadataModelNameExplicitlySet = true;
						}
						_metadataModelName = value;
					}
					else
					{
						if (_metadataModelName != value)
						{
							string oldValue = _metadataModelName;
							_metadataModelName = value;
							_isMetadataModelNameExplicitlySet = true;

							VulcanOnPropertyChanged("MetadataModelName", oldValue, _metadataModelName);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("MetadataModelName"));
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Gets or sets the value of the _metadataInstanceName field.
		/// </summary>
		[AstXNameBinding("MetadataInstanceName", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string MetadataInstanceName
		{
			get { return _metadataInstanceName; }
			set 
			{
				// Example: changing MetadataInstanceName from null to the empty string is a
				// change. The flag turns true, and MetadataInstanceName_EmitSingletonXml will
				// later write an empty attribute rather than remove it.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetMetadataInstanceName++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_metadataInstanceName != value)
						{
							_isMetadataInstanceNameExplicitlySet = true;
						}
						_metadataInstanceName = value;
					}
					else
					{
						if (_metadataInstanceName != value)
						{
							string oldValue = _metadataInstanceName;
							_metadataInstanceName = value;
							_isMetadataInstanceNameExplicitlySet = true;

							VulcanOnPropertyChanged("MetadataInstanceName", oldValue, _metadataInstanceName);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("MetadataInstanceName"));
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Gets or sets the value of the _mainLogo field.
		/// </summary>
		[AstXNameBinding("MainLogo", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string MainLogo
		{
			get { return _mainLogo; }
			set 
			{
				// Same pattern for MainLogo. Setting it back to null is also a change, and the
				// emitter answers it by removing the attribute.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetMainLogo++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_mainLogo != value)
						{
							_isMainLogoExplicitlySet = true;
						}
						_mainLogo = value;
					}
					else
					{
						if (_mainLogo != value)
						{
							string oldValue = _mainLogo;
							_mainLogo = value;
							_isMainLogoExplicitlySet = true;

							VulcanOnPropertyChanged("MainLogo", oldValue, _mainLogo);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("MainLogo"));
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Gets or sets the value of the _versionMajor field.
		/// </summary>
		[AstXNameBinding("VersionMajor", PropertyRole.Definition, SchemaType.Attribute, false)]
		public int VersionMajor
		{
			get { return _versionMajor; }
			set 
			{
				// Example: a fresh root has VersionMajor 5. Setting it to 5 leaves the flag false
				// and raises nothing, so the emitter writes no attribute. Setting it to 6 sets the
				// flag and raises a change event carrying 5 as the old value and 6 as the new one.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetVersionMajor++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_versionMajor != value)
						{
							_isVersionMajorExplicitlySet = true;
						}
						_versionMajor = value;
					}
					else
					{
						if (_versionMajor != value)
						{
							int oldValue = _versionMajor;
							_versionMajor = value;
							_isVersionMajorExplicitlySet = true;

							VulcanOnPropertyChanged("VersionMajor", oldValue, _versionMajor);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionMajor"));
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Gets or sets the value of the _versionMinor field.
		/// </summary>
		[AstXNameBinding("VersionMinor", PropertyRole.Definition, SchemaType.Attribute, false)]
		public int VersionMinor
		{
			get { return _versionMinor; }
			set 
			{
				// Same guard, two-mode logic and int comparison as VersionMajor. The starting
				// value here is 0, so setting 0 on a fresh root is not a change.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetVersionMinor++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_versionMinor != value)
						{
							_isVersionMinorExplicitlySet = true;
						}
						_versionMinor = value;
					}
					else
					{
						if (_versionMinor != value)
						{
							int oldValue = _versionMinor;
							_versionMinor = value;
							_isVersionMinorExplicitlySet = true;

							VulcanOnPropertyChanged("VersionMinor", oldValue, _versionMinor);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionMinor"));
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Gets or sets the value of the _versionBuild field.
		/// </summary>
		[AstXNameBinding("VersionBuild", PropertyRole.Definition, SchemaType.Attribute, false)]
		public int VersionBuild
		{
			get { return _versionBuild; }
			set 
			{
				// Same pattern as VersionMinor. Build numbers start at 0 and only a different
				// value sets the flag.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetVersionBuild++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_versionBuild != value)
						{
							_isVersionBuildExplicitlySet = true;
						}
						_versionBuild = value;
					}
					else
					{
						if (_versionBuild != value)
						{
							int oldValue = _versionBuild;
							_versionBuild = value;
							_isVersionBuildExplicitlySet = true;

							VulcanOnPropertyChanged("VersionBuild", oldValue, _versionBuild);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionBuild"));
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Gets or sets the value of the _versionRevision field.
		/// </summary>
		[AstXNameBinding("VersionRevision", PropertyRole.Definition, SchemaType.Attribute, false)]
		public int VersionRevision
		{
			get { return _versionRevision; }
			set 
			{
				// Same pattern as VersionMinor. Revision numbers start at 0 and only a different
				// value sets the flag.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetVersionRevision++;

					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_versionRevision != value)
						{
							_isVersionRevisionExplicitlySet = true;
						}
						_versionRevision = value;
					}
					else
					{
						if (_versionRevision != value)
						{
							int oldValue = _versionRevision;
							_versionRevision = value;
							_isVersionRevisionExplicitlySet = true;

							VulcanOnPropertyChanged("VersionRevision", oldValue, _versionRevision);
							if (PropertyChangeNotificationTarget != null)
							{
								PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VersionRevision"));
							}
						}
					}
				}
			}

		}

		#region Framework item property support functions and schema members

		/// <summary>
		/// Gets the value of the given property.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <returns>The value of the given property.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
			// Names are matched with exact, case-sensitive string equality. Any other name,
			// including inherited properties, is answered by the base. Collection properties
			// return the live collection instances, and the Guid and int properties come back
			// boxed.
			if (propertyName == "Files") { return Files; }
			if (propertyName == "ExtensionPointCategories") { return ExtensionPointCategories; }
			if (propertyName == "Guid") { return Guid; }
			if (propertyName == "SettingCategories") { return SettingCategories; }
			if (propertyName == "MetadataModelName") { return MetadataModelName; }
			if (propertyName == "MetadataInstanceName") { return MetadataInstanceName; }
			if (propertyName == "MainLogo") { return MainLogo; }
			if (propertyName == "VersionMajor") { return VersionMajor; }
			if (propertyName == "VersionMinor") { return VersionMinor; }
			if (propertyName == "VersionBuild") { return VersionBuild; }
			if (propertyName == "VersionRevision") { return VersionRevision; }
			return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Reacts to the changed event for the given collection property.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="propertyName">The name of the property whose collection has changed.</param>
        /// <param name="e">The event arguments.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
			// At most one local handler runs for a given name, and the base is always notified
			// afterwards, including for names this class does not own.
			if (propertyName == "Files") { _files_CollectionChanged(sender, e); }
			if (propertyName == "ExtensionPointCategories") { _extensionPointCategories_CollectionChanged(sender, e); }
			if (propertyName == "SettingCategories") { _settingCategories_CollectionChanged(sender, e); }
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

        /// <summary>
        /// Keeps symbol definitions in step with the Files list. Move and Reset actions match
        /// neither branch below, so for them the handler only forwards the event.
        /// </summary>
        private void _files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // For Remove and Replace, the outgoing items are undefined before any incoming item is
            // defined. This way a Replace releases the old item's symbol before the new item
            // registers its own.
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((IReferenceableItem)oldItem).Undefine();
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
				// Each added item is tagged with the owning property name before DefineSymbol
				// runs. The casts to IReferenceableItem and IXObjectMappingProvider throw
				// InvalidCastException if an item implements neither.
				foreach (var newItem in e.NewItems)
				{
					var referenceableItem = (IReferenceableItem)newItem;
					((IXObjectMappingProvider)referenceableItem).XmlMapping.PropertyName = "Files";
					referenceableItem.DefineSymbol();
				}
            }

			// Listeners are informed only after the symbols have been updated, so they observe the
			// list with its definitions already in place. Local listeners are told first, then the
			// notification target when one exists.
			VulcanOnCollectionPropertyChanged("Files", e);

			if (PropertyChangeNotificationTarget != null)
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Files", e);
			}
		}

        /// <summary>
        /// Same steps as _files_CollectionChanged, but items are tagged with the property name
        /// ExtensionPointCategories.
        /// </summary>
        private void _extensionPointCategories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((IReferenceableItem)oldItem).Undefine();
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
				foreach (var newItem in e.NewItems)
				{
					var referenceableItem = (IReferenceableItem)newItem;
					((IXObjectMappingProvider)referenceableItem).XmlMapping.PropertyName = "ExtensionPointCategories";
					referenceableItem.DefineSymbol();
				}
            }

			VulcanOnCollectionPropertyChanged("ExtensionPointCategories", e);

			if (PropertyChangeNotificationTarget != null)
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ExtensionPointCategories", e);
			}
		}

        /// <summary>
        /// Same steps as _files_CollectionChanged, but items are tagged with the property name
        /// SettingCategories.
        /// </summary>
        private void _settingCategories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((IReferenceableItem)oldItem).Undefine();
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
				foreach (var newItem in e.NewItems)
				{
					var referenceableItem = (IReferenceableItem)newItem;
					((IXObjectMappingProvider)referenceableItem).XmlMapping.PropertyName = "SettingCategories";
					referenceableItem.DefineSymbol();
				}
            }

			VulcanOnCollectionPropertyChanged("SettingCategories", e);

			if (PropertyChangeNotificationTarget != null)
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "SettingCategories", e);
			}
		}

        /// <summary>
        /// Performs a deep copy from a source item to this item.
        /// </summary>
        /// <param name="frameworkItem">The source to copy from.</param>
        /// <param name="unboundReferences">A UnboundReferences instance to record any unbound references.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
			// The base copies inherited state first. A source that is not a BundleRoot then
			// contributes nothing further, and no error is raised.
			base.CopyFrom(frameworkItem, unboundReferences);
			BundleRoot sourceItem = frameworkItem as BundleRoot;

			if (sourceItem != null)
			{
				// The source's child objects are moved here, not cloned. Each one is re-parented
				// to this root and added to the matching list here, while the source's own lists
				// still contain the same objects.
				foreach (var childItem in sourceItem.Files)
				{
					childItem.ParentItem = this;
					Files.Add(childItem);
				}
				foreach (var childItem in sourceItem.ExtensionPointCategories)
				{
					childItem.ParentItem = this;
					ExtensionPointCategories.Add(childItem);
				}
				// Scalars are copied through the public setters, so the read-only guard, the
				// explicitly-set flags and the change events all apply. A value equal to this
				// root's current one leaves that property's flag as it was.
				Guid = sourceItem.Guid;
				foreach (var childItem in sourceItem.SettingCategories)
				{
					childItem.ParentItem = this;
					SettingCategories.Add(childItem);
				}
				MetadataModelName = sourceItem.MetadataModelName;
				MetadataInstanceName = sourceItem.MetadataInstanceName;
				MainLogo = sourceItem.MainLogo;
				VersionMajor = sourceItem.VersionMajor;
				VersionMinor = sourceItem.VersionMinor;
				VersionBuild = sourceItem.VersionBuild;
				VersionRevision = sourceItem.VersionRevision;
			}
		}

        /// <summary>
        /// Performs a deep copy-merge from a source item to this item.
        /// </summary>
        /// <param name="frameworkItem">The source to be copied from.</param>
        /// <param name="unboundReferences">A UnboundReferences instance to record any unbound references.</param>
        /// <param name="mergeBoundXObjects">Flag whether to copy cached XML nodes that are already bound to a DOM in the target item.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
			// Collections are merged for the source's BimlFile only. Children of this root that
			// came from that same file are aligned, updated, inserted or removed. Children that
			// came from other files keep their places untouched.
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			BundleRoot sourceItem = frameworkItem as BundleRoot;

			if (sourceItem != null)
			{
				Files_MergeCollectionProperty(sourceItem.BimlFile, sourceItem.Files, unboundReferences, mergeBoundXObjects);
				ExtensionPointCategories_MergeCollectionProperty(sourceItem.BimlFile, sourceItem.ExtensionPointCategories, unboundReferences, mergeBoundXObjects);
				// The mapped element is looked up once and reused for every scalar below. When
				// there is no mapped element, re-annotation is skipped, but the values are still
				// copied.
				XElement parentElement = XmlMapping.GetXObject() as XElement;
				XName propertyXName;
				if (parentElement != null)
				{
					propertyXName = XName.Get("Guid");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						// Swapping the IFrameworkItem annotation makes this root the item that is
						// found when code walks from the existing XML attribute back to the model.
						// The re-annotation happens before the value is set.
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				// Assigning through the property means the merged value is flagged as explicitly
				// set only if it differs from this root's current value. Each following scalar
				// repeats the same re-annotate-then-assign step for its own attribute.
				Guid = sourceItem.Guid;
				SettingCategories_MergeCollectionProperty(sourceItem.BimlFile, sourceItem.SettingCategories, unboundReferences, mergeBoundXObjects);
				if (parentElement != null)
				{
					propertyXName = XName.Get("MetadataModelName");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				MetadataModelName = sourceItem.MetadataModelName;
				if (parentElement != null)
				{
					propertyXName = XName.Get("MetadataInstanceName");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				MetadataInstanceName = sourceItem.MetadataInstanceName;
				if (parentElement != null)
				{
					propertyXName = XName.Get("MainLogo");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				MainLogo = sourceItem.MainLogo;
				if (parentElement != null)
				{
					propertyXName = XName.Get("VersionMajor");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				VersionMajor = sourceItem.VersionMajor;
				if (parentElement != null)
				{
					propertyXName = XName.Get("VersionMinor");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				VersionMinor = sourceItem.VersionMinor;
				if (parentElement != null)
				{
					propertyXName = XName.Get("VersionBuild");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				VersionBuild = sourceItem.VersionBuild;
				if (parentElement != null)
				{
					propertyXName = XName.Get("VersionRevision");
					var xmlAttribute = parentElement.Attribute(propertyXName);
					if (xmlAttribute != null)
					{
						xmlAttribute.RemoveAnnotations<IFrameworkItem>();
						xmlAttribute.AddAnnotation(this);
					}
				}
				VersionRevision = sourceItem.VersionRevision;
			}
		}
		/// <summary>
		/// Aligns the same-file Files entries of this root with sourceList, in order. foundItems
		/// starts as the source count minus the same-file target count. A positive value means
		/// inserts are still owed, a negative value means removals are owed, and zero means the
		/// lengths already match.
		/// </summary>
		private void Files_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<BundleFileEntry> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// Example: source A, B, C against same-file targets A, C gives foundItems 1. A merges
			// into A. For B the next target is C, so a new item is inserted before C and
			// foundItems drops to 0. That new item is then merged from B, and finally C merges
			// into C.
			int foundItems = sourceList.Count - Files.Count(item => item.BimlFile == bimlFile);
			int cItem = 0;
			foreach (var sourceItem in sourceList)
			{
				// Skips entries owned by other files, so cItem always lands on the next same-file
				// entry or past the end of the list.
				while (cItem < Files.Count && Files[cItem].BimlFile != bimlFile)
				{
					cItem++;
				}
				// A name mismatch leads to an insert or a removal only while foundItems is
				// nonzero. Once the counts balance, each source item is merged by position into
				// the next same-file target, even when the names differ.
				if (foundItems != 0 && (cItem >= Files.Count || Files[cItem].Name != sourceItem.Name))
				{
					if (foundItems > 0)
					{
						Files.Insert(cItem, (BundleFileEntry)InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking));
						foundItems--;
					}
					else
					{
						// Example: source A, C against targets A, B, C gives foundItems -1. At
						// source C the target is B, so B is removed and foundItems reaches 0. The
						// loop then stops with cItem pointing at C, which is merged normally.
						while (foundItems < 0 && (cItem >= Files.Count || Files[cItem].Name != sourceItem.Name))
						{
							Files.RemoveAt(cItem);
							foundItems++;
							while (cItem < Files.Count && Files[cItem].BimlFile != bimlFile)
							{
								cItem++;
							}
						}
					}
				}
				// When the runtime types match, the existing object is updated in place. It keeps
				// its identity, so anything already holding it stays attached.
				if (Files[cItem].GetType() == sourceItem.GetType())
				{
					Files[cItem].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
				}
				else
				{
					// When the types differ, the object is replaced by a fresh instance of the
					// source's type, created for this file and then merged from the source.
					Files.RemoveAt(cItem);
					Files.Insert(cItem, (BundleFileEntry)InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking));
					Files[cItem].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
					if (Files[cItem].Name == sourceItem.Name)
					{
						// Redirect any references to the merged object from any references within
						// the same BimlFile.

						var iapReferences = new List<FrameworkItemReference>(Files[cItem].References);

						var frameworkReferences = iapReferences;

						foreach (var reference in frameworkReferences)
						{
							reference.RedirectReference(sourceItem);
						}
					}
				}
				// Moves past the target just handled, so the next source item is compared against
				// the following same-file entry.
				cItem++;
			}
			// Any surplus of same-file targets left after every source item has been consumed is
			// removed here, one entry at a time, skipping other files' entries before each
			// removal.
			while (foundItems < 0)
			{
				while (cItem < Files.Count && Files[cItem].BimlFile != bimlFile)
				{
					cItem++;
				}
				Files.RemoveAt(cItem);
				foundItems++;
			}
		}
		/// <summary>
		/// Same algorithm as Files_MergeCollectionProperty, applied to ExtensionPointCategories and
		/// matching items by Name.
		/// </summary>
		private void ExtensionPointCategories_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<BundleExtensionPointCategory> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			int foundItems = sourceList.Count - ExtensionPointCategories.Count(item => item.BimlFile == bimlFile);
			int cItem = 0;
			foreach (var sourceItem in sourceList)
			{
				while (cItem < ExtensionPointCategories.Count && ExtensionPointCategories[cItem].BimlFile != bimlFile)
				{
					cItem++;
				}
				if (foundItems != 0 && (cItem >= ExtensionPointCategories.Count || ExtensionPointCategories[cItem].Name != sourceItem.Name))
				{
					if (foundItems > 0)
					{
						ExtensionPointCategories.Insert(cItem, (BundleExtensionPointCategory)InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking));
						foundItems--;
					}
					else
					{
						while (foundItems < 0 && (cItem >= ExtensionPointCategories.Count || ExtensionPointCategories[cItem].Name != sourceItem.Name))
						{
							ExtensionPointCategories.RemoveAt(cItem);
							foundItems++;
							while (cItem < ExtensionPointCategories.Count && ExtensionPointCategories[cItem].BimlFile != bimlFile)
							{
								cItem++;
							}
						}
					}
				}
				if (ExtensionPointCategories[cItem].GetType() == sourceItem.GetType())
				{
					ExtensionPointCategories[cItem].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
				}
				else
				{
					ExtensionPointCategories.RemoveAt(cItem);
					ExtensionPointCategories.Insert(cItem, (BundleExtensionPointCategory)InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking));
					ExtensionPointCategories[cItem].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
					if (ExtensionPointCategories[cItem].Name == sourceItem.Name)
					{
						// Redirect any references to the merged object from any references within
						// the same BimlFile.

						var iapReferences = new List<FrameworkItemReference>(ExtensionPointCategories[cItem].References);

						var frameworkReferences = iapReferences;

						foreach (var reference in frameworkReferences)
						{
							reference.RedirectReference(sourceItem);
						}
					}
				}
				cItem++;
			}
			while (foundItems < 0)
			{
				while (cItem < ExtensionPointCategories.Count && ExtensionPointCategories[cItem].BimlFile != bimlFile)
				{
					cItem++;
				}
				ExtensionPointCategories.RemoveAt(cItem);
				foundItems++;
			}
		}
		/// <summary>
		/// Same algorithm as Files_MergeCollectionProperty, applied to SettingCategories and
		/// matching items by Name.
		/// </summary>
		private void SettingCategories_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<BundleSettingCategory> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			int foundItems = sourceList.Count - SettingCategories.Count(item => item.BimlFile == bimlFile);
			int cItem = 0;
			foreach (var sourceItem in sourceList)
			{
				while (cItem < SettingCategories.Count && SettingCategories[cItem].BimlFile != bimlFile)
				{
					cItem++;
				}
				if (foundItems != 0 && (cItem >= SettingCategories.Count || SettingCategories[cItem].Name != sourceItem.Name))
				{
					if (foundItems > 0)
					{
						SettingCategories.Insert(cItem, (BundleSettingCategory)InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking));
						foundItems--;
					}
					else
					{
						while (foundItems < 0 && (cItem >= SettingCategories.Count || SettingCategories[cItem].Name != sourceItem.Name))
						{
							SettingCategories.RemoveAt(cItem);
							foundItems++;
							while (cItem < SettingCategories.Count && SettingCategories[cItem].BimlFile != bimlFile)
							{
								cItem++;
							}
						}
					}
				}
				if (SettingCategories[cItem].GetType() == sourceItem.GetType())
				{
					SettingCategories[cItem].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
				}
				else
				{
					SettingCategories.RemoveAt(cItem);
					SettingCategories.Insert(cItem, (BundleSettingCategory)InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking));
					SettingCategories[cItem].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
					if (SettingCategories[cItem].Name == sourceItem.Name)
					{
						// Redirect any references to the merged object from any references within
						// the same BimlFile.

						var iapReferences = new List<FrameworkItemReference>(SettingCategories[cItem].References);

						var frameworkReferences = iapReferences;

						foreach (var reference in frameworkReferences)
						{
							reference.RedirectReference(sourceItem);
						}
					}
				}
				cItem++;
			}
			while (foundItems < 0)
			{
				while (cItem < SettingCategories.Count && SettingCategories[cItem].BimlFile != bimlFile)
				{
					cItem++;
				}
				SettingCategories.RemoveAt(cItem);
				foundItems++;
			}
		}
        /// <summary>
        /// Emit XML elements and attributes for the given action.
        /// </summary>
        /// <param name="action">Action.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Nothing is written until the XML mapping is complete. The base handles inherited
            // properties before the per-property dispatch. Collection names expect an
            // AstEngineCollectionAction, and the explicit cast throws InvalidCastException for any
            // other action type.
            if (XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);

				if (action.PropertyName == "Files") { Files_EmitCollectionXml((AstEngineCollectionAction)action); }
				if (action.PropertyName == "ExtensionPointCategories") { ExtensionPointCategories_EmitCollectionXml((AstEngineCollectionAction)action); }
				if (action.PropertyName == "Guid") { Guid_EmitSingletonXml(); }
				if (action.PropertyName == "SettingCategories") { SettingCategories_EmitCollectionXml((AstEngineCollectionAction)action); }
				if (action.PropertyName == "MetadataModelName") { MetadataModelName_EmitSingletonXml(); }
				if (action.PropertyName == "MetadataInstanceName") { MetadataInstanceName_EmitSingletonXml(); }
				if (action.PropertyName == "MainLogo") { MainLogo_EmitSingletonXml(); }
				if (action.PropertyName == "VersionMajor") { VersionMajor_EmitSingletonXml(); }
				if (action.PropertyName == "VersionMinor") { VersionMinor_EmitSingletonXml(); }
				if (action.PropertyName == "VersionBuild") { VersionBuild_EmitSingletonXml(); }
				if (action.PropertyName == "VersionRevision") { VersionRevision_EmitSingletonXml(); }
			}
		}
		/// <summary>
        /// Emit XML elements and attributes for the property at the provided index.
        /// </summary>
		/// <param name="propertyName">The property name.</param>
        /// <param name="index">The property index.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Rewrites a single slot. Collections replace the element at index, while scalars
            // ignore index and rewrite their attribute exactly as EmitXmlForAction does.
            if (XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);

				if (propertyName == "Files") { Files_EmitCollectionReplaceXml(index); }
				if (propertyName == "ExtensionPointCategories") { ExtensionPointCategories_EmitCollectionReplaceXml(index); }
				if (propertyName == "Guid") { Guid_EmitSingletonXml(); }
				if (propertyName == "SettingCategories") { SettingCategories_EmitCollectionReplaceXml(index); }
				if (propertyName == "MetadataModelName") { MetadataModelName_EmitSingletonXml(); }
				if (propertyName == "MetadataInstanceName") { MetadataInstanceName_EmitSingletonXml(); }
				if (propertyName == "MainLogo") { MainLogo_EmitSingletonXml(); }
				if (propertyName == "VersionMajor") { VersionMajor_EmitSingletonXml(); }
				if (propertyName == "VersionMinor") { VersionMinor_EmitSingletonXml(); }
				if (propertyName == "VersionBuild") { VersionBuild_EmitSingletonXml(); }
				if (propertyName == "VersionRevision") { VersionRevision_EmitSingletonXml(); }
			}
		}

		private void Files_EmitCollectionXml(AstEngineCollectionAction action)
        {
            // An Add writes all new items through the wrapper helper, which first obtains the list
            // element through XmlEmitter.GetListElement.
            if (action.ActionType == ActionType.CollectionAdd)
            {
                Files_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }

            if (action.ActionType == ActionType.CollectionRemove)
            {
				// Records the documents whose removed items were actually attached to XML, so the
				// empty-wrapper cleanup below runs once per document even when many items are
				// removed.
				var removedDocuments = new HashSet<XDocument>();
                for (int i = 0; i < action.OldItems.Count; i++)
				{
					var frameworkItem = action.OldItems[i] as IFrameworkItem;
					// An item counts only if it has a mapping with an XPath and its XObject has a
					// parent. The document is taken from the removed item's own BimlFile.
					if (frameworkItem != null && (frameworkItem.XmlMapping != null) && (frameworkItem.XmlMapping.XPath != null) && (frameworkItem.XmlMapping.GetXObject().Parent != null))
					{
						removedDocuments.Add(frameworkItem.BimlFile.XDocument);
					}
					// The XML removal is emitted for every old item, attached or not. The target
					// position passed along is OldStartingIndex plus i.
					Files_EmitCollectionRemoveXml(i, action);
				}

				// A wrapper left with no child elements is dropped. The lookup is the document
				// root's direct Files child in the schema namespace. Comments or text left in the
				// wrapper do not keep it alive, because only elements are checked.
				foreach (var document in removedDocuments)
				{
					var wrapper = document.Root.Element(XName.Get("Files", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null && !wrapper.Elements().Any())
					{
						wrapper.Remove();
					}
				}
            }

            // A Clear removes the whole wrapper element at once rather than removing its children
            // one by one.
            if (action.ActionType == ActionType.CollectionClear)
            {
                Files_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.CollectionMove)
            {
                Files_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

			if (action.ActionType == ActionType.CollectionReplace)
            {
				
				Files_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Inserts the XML for Files[index] into listElement. The indent depth comes from the
        /// reference element at that slot, or is one level deeper than listElement when there is no
        /// reference. With neither element present, depth stays 0.
        /// </summary>
        private void Files_EmitCollectionAddXml(int index, XElement listElement)
        {
            var referenceElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var childItem = Files[index];
            var depth = 0;

            if (referenceElement != null)
            {
				depth = XmlEmitter.GetLeftIndexCount(referenceElement);
            }
			else if (listElement != null)
			{
				depth = XmlEmitter.GetLeftIndexCount(listElement) + 1;
			}

            childItem.ParentItem = this;
			var builder = new CulturedStringBuilder();
			// The fragment is built with the default namespace declared, so XElement.Parse places
			// the new element and its children in the schema namespace that the wrapper uses.
			// Without the declaration, the parsed names would be in no namespace.
			childItem.GetBimlFragment(builder, depth, true);

            // PreserveWhitespace keeps the fragment's own line breaks and indentation inside the
            // surrounding document.
            var element = XElement.Parse(builder.ToString(), LoadOptions.PreserveWhitespace);

            // With no reference element, the item is appended at the end of the list as indent,
            // element, then a newline indented one level less, so the closing wrapper tag stays
            // aligned.
            if (referenceElement == null && listElement != null)
            {
				listElement.Add(new XText(CulturedStringBuilder.GetIndent(depth, listElement.Value)), element, new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(depth - 1)));
            }
            else if (referenceElement != null)
            {
                // At index 0 the new element is placed before the reference element and followed
                // by a newline. At any other index it is placed after the reference element and
                // preceded by a newline and indent.
                if (index == 0)
                {
                    referenceElement.AddBeforeSelf(new XText(CulturedStringBuilder.GetIndent(depth)), element, new XText(Environment.NewLine));
                }
                else
                {
                    referenceElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(depth)), element);
                }
            }

			// The mapping is tagged with Files after insertion, which ties the child back to this
			// list for later removals and replaces.
			childItem.XmlMapping.PropertyName = "Files";
        }

        private void Files_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
			// GetListElement receives the list's current count and the number of added items. The
			// returned element is reused for every new item in the batch.
			var listElement = XmlEmitter.GetListElement(
							XmlMapping,
							BimlFile,
							"Files",
							"http://schemas.ixvatro.com/Settings.xsd",
							Files.Count,
							count);

            // Each new item i is written at startingIndex + i. For example, three items added at
            // index 2 are emitted for indexes 2, 3 and 4, in that order.
            for (int i = 0; i < count; i++)
            {
                Files_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }

		private void Files_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
		{
			// Needs both a mapping and a BimlFile; if either is missing, the call does nothing.
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					// The wrapper is looked up directly under this root's mapped element in the
					// schema namespace. If it is missing, there is nothing to remove.
					var wrapper = parentElement.Element(XName.Get("Files", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						var xElement = XmlEmitter.GetTargetCollectionXElement(wrapper, action.OldStartingIndex + index, true);
						if (xElement != null)
						{
							var previousElement = xElement.PreviousNode as XText;
							// Whitespace-only text nodes directly before the element are removed
							// along with it, so deleting an entry leaves no blank line. The walk
							// stops at the first node that is not text, or at text with visible
							// content.
							while (previousElement != null && previousElement.ToString().Trim().Length == 0)
							{
								XText nextElement = previousElement.PreviousNode as XText;
								previousElement.Remove();
								previousElement = nextElement;
							}

							xElement.Remove();
						}
					}
				}
			}
		}

		private void Files_EmitCollectionClearXml()
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					// Removes the wrapper along with everything inside it, including any comments
					// or non-entry elements.
					var wrapper = parentElement.Element(XName.Get("Files", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						wrapper.Remove();
					}
				}
			}
		}

		private void Files_EmitCollectionMoveXml(int oldIndex, int newIndex)
		{
		}

		/// <summary>
		/// Replaces the element at index in the existing wrapper with the child's mapped XML, named
		/// File. If there is no wrapper, nothing happens.
		/// </summary>
		private void Files_EmitCollectionReplaceXml(int index)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get("Files", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						var xElement = XmlEmitter.GetTargetCollectionXElement(wrapper, index, true);
						var childItem = Files[index];
						var propertyName = XName.Get("File", "http://schemas.ixvatro.com/Settings.xsd");
						childItem.ParentItem = this;
						// The element name is forced to File, the name used by this list's
						// entries, and the child's mapping is then re-tagged with Files before the
						// swap.
						var newXML = XmlEmitter.ChangeXObjectName(childItem.XmlMapping.GetXObject(), propertyName);
						childItem.XmlMapping.PropertyName = "Files";
						xElement.ReplaceWith(newXML);
					}
				}
			}
		}

        /// <summary>
        /// Same dispatch and empty-wrapper cleanup as Files_EmitCollectionXml, but on the
        /// ExtensionPointCategories wrapper.
        /// </summary>
        private void ExtensionPointCategories_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if (action.ActionType == ActionType.CollectionAdd)
            {
                ExtensionPointCategories_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }

            if (action.ActionType == ActionType.CollectionRemove)
            {
				var removedDocuments = new HashSet<XDocument>();
                for (int i = 0; i < action.OldItems.Count; i++)
				{
					var frameworkItem = action.OldItems[i] as IFrameworkItem;
					if (frameworkItem != null && (frameworkItem.XmlMapping != null) && (frameworkItem.XmlMapping.XPath != null) && (frameworkItem.XmlMapping.GetXObject().Parent != null))
					{
						removedDocuments.Add(frameworkItem.BimlFile.XDocument);
					}
					ExtensionPointCategories_EmitCollectionRemoveXml(i, action);
				}

				foreach (var document in removedDocuments)
				{
					var wrapper = document.Root.Element(XName.Get("ExtensionPointCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null && !wrapper.Elements().Any())
					{
						wrapper.Remove();
					}
				}
            }

            if (action.ActionType == ActionType.CollectionClear)
            {
                ExtensionPointCategories_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.CollectionMove)
            {
                ExtensionPointCategories_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

			if (action.ActionType == ActionType.CollectionReplace)
            {
				
				ExtensionPointCategories_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Same insertion and indentation rules as Files_EmitCollectionAddXml, tagging the child
        /// with ExtensionPointCategories.
        /// </summary>
        private void ExtensionPointCategories_EmitCollectionAddXml(int index, XElement listElement)
        {
            var referenceElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var childItem = ExtensionPointCategories[index];
            var depth = 0;

            if (referenceElement != null)
            {
				depth = XmlEmitter.GetLeftIndexCount(referenceElement);
            }
			else if (listElement != null)
			{
				depth = XmlEmitter.GetLeftIndexCount(listElement) + 1;
			}

            childItem.ParentItem = this;
			var builder = new CulturedStringBuilder();
			childItem.GetBimlFragment(builder, depth, true);

            var element = XElement.Parse(builder.ToString(), LoadOptions.PreserveWhitespace);

            if (referenceElement == null && listElement != null)
            {
				listElement.Add(new XText(CulturedStringBuilder.GetIndent(depth, listElement.Value)), element, new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(depth - 1)));
            }
            else if (referenceElement != null)
            {
                if (index == 0)
                {
                    referenceElement.AddBeforeSelf(new XText(CulturedStringBuilder.GetIndent(depth)), element, new XText(Environment.NewLine));
                }
                else
                {
                    referenceElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(depth)), element);
                }
            }

			childItem.XmlMapping.PropertyName = "ExtensionPointCategories";
        }

        /// <summary>
        /// Same batching as Files_EmitCollectionAddWithWrapperXml, using the
        /// ExtensionPointCategories wrapper name.
        /// </summary>
        private void ExtensionPointCategories_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
			var listElement = XmlEmitter.GetListElement(
							XmlMapping,
							BimlFile,
							"ExtensionPointCategories",
							"http://schemas.ixvatro.com/Settings.xsd",
							ExtensionPointCategories.Count,
							count);

            for (int i = 0; i < count; i++)
            {
                ExtensionPointCategories_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }

		/// <summary>
		/// Same whitespace-trimming removal as Files_EmitCollectionRemoveXml, inside the
		/// ExtensionPointCategories wrapper.
		/// </summary>
		private void ExtensionPointCategories_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get("ExtensionPointCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						var xElement = XmlEmitter.GetTargetCollectionXElement(wrapper, action.OldStartingIndex + index, true);
						if (xElement != null)
						{
							var previousElement = xElement.PreviousNode as XText;
							while (previousElement != null && previousElement.ToString().Trim().Length == 0)
							{
								XText nextElement = previousElement.PreviousNode as XText;
								previousElement.Remove();
								previousElement = nextElement;
							}

							xElement.Remove();
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the entire ExtensionPointCategories wrapper when one exists under the mapped
		/// element.
		/// </summary>
		private void ExtensionPointCategories_EmitCollectionClearXml()
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get("ExtensionPointCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						wrapper.Remove();
					}
				}
			}
		}

		private void ExtensionPointCategories_EmitCollectionMoveXml(int oldIndex, int newIndex)
		{
		}

		/// <summary>
		/// Same replacement as Files_EmitCollectionReplaceXml. The element name is forced to
		/// Category, the name both category lists use.
		/// </summary>
		private void ExtensionPointCategories_EmitCollectionReplaceXml(int index)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get("ExtensionPointCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						var xElement = XmlEmitter.GetTargetCollectionXElement(wrapper, index, true);
						var childItem = ExtensionPointCategories[index];
						var propertyName = XName.Get("Category", "http://schemas.ixvatro.com/Settings.xsd");
						childItem.ParentItem = this;
						var newXML = XmlEmitter.ChangeXObjectName(childItem.XmlMapping.GetXObject(), propertyName);
						childItem.XmlMapping.PropertyName = "ExtensionPointCategories";
						xElement.ReplaceWith(newXML);
					}
				}
			}
		}

        /// <summary>
        /// Writes the Guid attribute only after the Guid has been explicitly set. Unlike the string
        /// properties, the Guid has no path that removes the attribute.
        /// </summary>
        private void Guid_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                var propertyXName = XName.Get("Guid");
                if (_isGuidExplicitlySet)
                {
                    // Guid.ToString with no format gives the hyphenated 32-digit form, which the
                    // System.Guid constructor used in ParseAttribute reads back.
                    parentElement.SetAttributeValue(propertyXName, Guid.ToString());
                }
            }
        }

        /// <summary>
        /// Same dispatch and empty-wrapper cleanup as Files_EmitCollectionXml, but on the
        /// SettingCategories wrapper.
        /// </summary>
        private void SettingCategories_EmitCollectionXml(AstEngineCollectionAction action)
        {
            if (action.ActionType == ActionType.CollectionAdd)
            {
                SettingCategories_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
            }

            if (action.ActionType == ActionType.CollectionRemove)
            {
				var removedDocuments = new HashSet<XDocument>();
                for (int i = 0; i < action.OldItems.Count; i++)
				{
					var frameworkItem = action.OldItems[i] as IFrameworkItem;
					if (frameworkItem != null && (frameworkItem.XmlMapping != null) && (frameworkItem.XmlMapping.XPath != null) && (frameworkItem.XmlMapping.GetXObject().Parent != null))
					{
						removedDocuments.Add(frameworkItem.BimlFile.XDocument);
					}
					SettingCategories_EmitCollectionRemoveXml(i, action);
				}

				foreach (var document in removedDocuments)
				{
					var wrapper = document.Root.Element(XName.Get("SettingCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null && !wrapper.Elements().Any())
					{
						wrapper.Remove();
					}
				}
            }

            if (action.ActionType == ActionType.CollectionClear)
            {
                SettingCategories_EmitCollectionClearXml();
            }

            if (action.ActionType == ActionType.CollectionMove)
            {
                SettingCategories_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            }

			if (action.ActionType == ActionType.CollectionReplace)
            {
				
				SettingCategories_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Same insertion and indentation rules as Files_EmitCollectionAddXml, tagging the child
        /// with SettingCategories.
        /// </summary>
        private void SettingCategories_EmitCollectionAddXml(int index, XElement listElement)
        {
            var referenceElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            var childItem = SettingCategories[index];
            var depth = 0;

            if (referenceElement != null)
            {
				depth = XmlEmitter.GetLeftIndexCount(referenceElement);
            }
			else if (listElement != null)
			{
				depth = XmlEmitter.GetLeftIndexCount(listElement) + 1;
			}

            childItem.ParentItem = this;
			var builder = new CulturedStringBuilder();
			childItem.GetBimlFragment(builder, depth, true);

            var element = XElement.Parse(builder.ToString(), LoadOptions.PreserveWhitespace);

            if (referenceElement == null && listElement != null)
            {
				listElement.Add(new XText(CulturedStringBuilder.GetIndent(depth, listElement.Value)), element, new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(depth - 1)));
            }
            else if (referenceElement != null)
            {
                if (index == 0)
                {
                    referenceElement.AddBeforeSelf(new XText(CulturedStringBuilder.GetIndent(depth)), element, new XText(Environment.NewLine));
                }
                else
                {
                    referenceElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(depth)), element);
                }
            }

			childItem.XmlMapping.PropertyName = "SettingCategories";
        }

        /// <summary>
        /// Same batching as Files_EmitCollectionAddWithWrapperXml, using the SettingCategories
        /// wrapper name.
        /// </summary>
        private void SettingCategories_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
        {
			var listElement = XmlEmitter.GetListElement(
							XmlMapping,
							BimlFile,
							"SettingCategories",
							"http://schemas.ixvatro.com/Settings.xsd",
							SettingCategories.Count,
							count);

            for (int i = 0; i < count; i++)
            {
                SettingCategories_EmitCollectionAddXml(startingIndex + i, listElement);
            }
        }

		/// <summary>
		/// Same whitespace-trimming removal as Files_EmitCollectionRemoveXml, inside the
		/// SettingCategories wrapper.
		/// </summary>
		private void SettingCategories_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get("SettingCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						var xElement = XmlEmitter.GetTargetCollectionXElement(wrapper, action.OldStartingIndex + index, true);
						if (xElement != null)
						{
							var previousElement = xElement.PreviousNode as XText;
							while (previousElement != null && previousElement.ToString().Trim().Length == 0)
							{
								XText nextElement = previousElement.PreviousNode as XText;
								previousElement.Remove();
								previousElement = nextElement;
							}

							xElement.Remove();
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the entire SettingCategories wrapper when one exists under the mapped element.
		/// </summary>
		private void SettingCategories_EmitCollectionClearXml()
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get("SettingCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						wrapper.Remove();
					}
				}
			}
		}

		private void SettingCategories_EmitCollectionMoveXml(int oldIndex, int newIndex)
		{
		}

		/// <summary>
		/// Same replacement as Files_EmitCollectionReplaceXml. Entries are renamed to Category
		/// before the swap.
		/// </summary>
		private void SettingCategories_EmitCollectionReplaceXml(int index)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get("SettingCategories", "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null)
					{
						var xElement = XmlEmitter.GetTargetCollectionXElement(wrapper, index, true);
						var childItem = SettingCategories[index];
						var propertyName = XName.Get("Category", "http://schemas.ixvatro.com/Settings.xsd");
						childItem.ParentItem = this;
						var newXML = XmlEmitter.ChangeXObjectName(childItem.XmlMapping.GetXObject(), propertyName);
						childItem.XmlMapping.PropertyName = "SettingCategories";
						xElement.ReplaceWith(newXML);
					}
				}
			}
		}

        /// <summary>
        /// A null value removes the attribute and returns. A non-null value is written only once it
        /// has been explicitly set. Example: a parsed name later set to null loses its attribute,
        /// while one set to the empty string is written as an empty attribute.
        /// </summary>
        private void MetadataModelName_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                if (MetadataModelName == null)
                {
                    var attribute = parentElement.Attribute(XName.Get("MetadataModelName"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }

                    return;
                }

                var propertyXName = XName.Get("MetadataModelName");
                if (_isMetadataModelNameExplicitlySet)
                {
                    parentElement.SetAttributeValue(propertyXName, MetadataModelName == null ? string.Empty : MetadataModelName.ToString());
                }
            } 
        }

        /// <summary>
        /// Same null-removes, flag-gated write as MetadataModelName_EmitSingletonXml, for
        /// MetadataInstanceName.
        /// </summary>
        private void MetadataInstanceName_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                if (MetadataInstanceName == null)
                {
                    var attribute = parentElement.Attribute(XName.Get("MetadataInstanceName"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }

                    return;
                }

                var propertyXName = XName.Get("MetadataInstanceName");
                if (_isMetadataInstanceNameExplicitlySet)
                {
                    parentElement.SetAttributeValue(propertyXName, MetadataInstanceName == null ? string.Empty : MetadataInstanceName.ToString());
                }
            } 
        }

        /// <summary>
        /// Same null-removes, flag-gated write as MetadataModelName_EmitSingletonXml, for MainLogo.
        /// </summary>
        private void MainLogo_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                if (MainLogo == null)
                {
                    var attribute = parentElement.Attribute(XName.Get("MainLogo"));
                    if (attribute != null)
                    {
                        attribute.Remove();
                    }

                    return;
                }

                var propertyXName = XName.Get("MainLogo");
                if (_isMainLogoExplicitlySet)
                {
                    parentElement.SetAttributeValue(propertyXName, MainLogo == null ? string.Empty : MainLogo.ToString());
                }
            } 
        }

        /// <summary>
        /// Formats with the invariant culture so the attribute text is the same under any current
        /// culture. When the flag is false, an existing attribute is left as it is.
        /// </summary>
        private void VersionMajor_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                var propertyXName = XName.Get("VersionMajor");
                if (_isVersionMajorExplicitlySet)
                {
                    parentElement.SetAttributeValue(propertyXName, VersionMajor.ToString(CultureInfo.InvariantCulture));
                }
            } 
        }

        /// <summary>
        /// Same flag-gated, invariant-culture write as VersionMajor_EmitSingletonXml.
        /// </summary>
        private void VersionMinor_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                var propertyXName = XName.Get("VersionMinor");
                if (_isVersionMinorExplicitlySet)
                {
                    parentElement.SetAttributeValue(propertyXName, VersionMinor.ToString(CultureInfo.InvariantCulture));
                }
            } 
        }

        /// <summary>
        /// Same flag-gated, invariant-culture write as VersionMajor_EmitSingletonXml.
        /// </summary>
        private void VersionBuild_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                var propertyXName = XName.Get("VersionBuild");
                if (_isVersionBuildExplicitlySet)
                {
                    parentElement.SetAttributeValue(propertyXName, VersionBuild.ToString(CultureInfo.InvariantCulture));
                }
            } 
        }

        /// <summary>
        /// Same flag-gated, invariant-culture write as VersionMajor_EmitSingletonXml.
        /// </summary>
        private void VersionRevision_EmitSingletonXml()
        {
            var parentElement = XmlMapping.GetXObject() as XElement;

            if (parentElement != null)
            {
                var propertyXName = XName.Get("VersionRevision");
                if (_isVersionRevisionExplicitlySet)
                {
                    parentElement.SetAttributeValue(propertyXName, VersionRevision.ToString(CultureInfo.InvariantCulture));
                }
            } 
        }

		/// <summary>
		/// Removes the current element's child XML element from its parent element (iaw, removes containing XML element from lists)
		/// </summary>
		/// <param name="propertyName">The property name</param>
		private void RemoveCollectionXmlElement(string propertyName)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;

				if (parentElement != null)
				{
					var wrapper = parentElement.Element(XName.Get(propertyName, "http://schemas.ixvatro.com/Settings.xsd"));
					if (wrapper != null && !wrapper.Nodes().OfType<XComment>().Any())
					{
						var previousElement = wrapper.PreviousNode as XText;
						while (previousElement != null)
						{
							XText nextElement = previousElement.PreviousNode as XText;
							previousElement.Remove();
							previousElement = nextElement;
						}

						wrapper.Remove();
					}
				}
			}
		}

		#endregion
		/// <summary>
		/// Writes the fields directly instead of going through the setters, so setting up the
		/// defaults raises no events and leaves every explicitly-set flag false. The SymbolTable is
		/// created before the collections that will hold defined items.
		/// </summary>
		private void InitializeAstNode()
		{
			SymbolTable = new SymbolTable(this);
			_files = new VulcanCollection<BundleFileEntry>() { ParentItem = this, PropertyName = "Files" };
			_extensionPointCategories = new VulcanCollection<BundleExtensionPointCategory>() { ParentItem = this, PropertyName = "ExtensionPointCategories" };
			_settingCategories = new VulcanCollection<BundleSettingCategory>() { ParentItem = this, PropertyName = "SettingCategories" };
			_versionMajor = 5;
			_versionMinor = 0;
			_versionBuild = 0;
			_versionRevision = 0;
		}

		/// <summary>
		/// Builds a new list on each call: the base's nodes first, then Files,
		/// ExtensionPointCategories and SettingCategories in list order. The null checks let it run
		/// even while a field is still unset.
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			var definedNodes = new VulcanCollection<IFrameworkItem>();

			definedNodes.AddRange(base.DefinedAstNodes());

			if (_files != null) { foreach (var item in _files) { definedNodes.Add(item); } }
			if (_extensionPointCategories != null) { foreach (var item in _extensionPointCategories) { definedNodes.Add(item); } }
			if (_settingCategories != null) { foreach (var item in _settingCategories) { definedNodes.Add(item); } }
			return definedNodes;
		}

		/// <summary>
		/// A root with no parent, or one not mapped under a property, is written as Bundle, the
		/// same name RootItemXsdName reports. Otherwise the base decides the element name.
		/// </summary>
		public override string GetSchemaLocalName()
		{
			if (ParentItem == null || XmlMapping.PropertyName == null)
			{
				return "Bundle";
			}
			return base.GetSchemaLocalName();
		}

		/// <summary>
		/// Returns exactly one boundary, this item's ScopeBoundary, in a new list on each call.
		/// </summary>
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary>(){ScopeBoundary};
		}

		/// <summary>
		/// All four overloads end up in Duplicate(parentItem, duplicateMapping). Arguments that are
		/// left out default to the current ParentItem and to an empty mapping.
		/// </summary>
		public override IFrameworkItem Duplicate()
		{
			return Duplicate(ParentItem);
		}

		/// <summary>
		/// Duplicates this instance and its children.
		/// </summary>
		/// <param name="duplicateMapping">Duplicate mapping to perform update on.</param>
		/// <returns>Duplicated instance.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return Duplicate(ParentItem, duplicateMapping);
		}

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}

		/// <summary>
		/// Duplicates this instance and adds it to the given parent item.
		/// </summary>
		/// <param name="parentItem">Parent item to attach dup'd node to.</param>
		/// <param name="duplicateMapping">Duplicate mapping to perform update on.</param>
		/// <returns>Duplicated instance.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The symbol table fills duplicateMapping with a duplicate for this root and its
			// defined descendants before any copying starts. DuplicateInto and the return
			// statement both read duplicateMapping[this], so a missing entry throws
			// KeyNotFoundException.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

			DuplicateInto(duplicateMapping[this], duplicateMapping);

			return duplicateMapping[this];
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// Targets of type BundleRoot or a derived type pass the check. A null target or any
			// other type raises ArgumentException.
			base.DuplicateInto(targetItem, duplicateMapping);

			if (targetItem == null || !typeof(BundleRoot).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}

			BundleRoot root = (BundleRoot)targetItem;

			// Each child's duplicate must already be in duplicateMapping. It is added to the
			// target's list before its own DuplicateInto fills it, so the target's list order
			// matches the source.
			foreach (var item in Files)
			{
				var childDup = duplicateMapping[item];
				root.Files.Add((BundleFileEntry)childDup);
				item.DuplicateInto(childDup, duplicateMapping);
			}

			foreach (var item in ExtensionPointCategories)
			{
				var childDup = duplicateMapping[item];
				root.ExtensionPointCategories.Add((BundleExtensionPointCategory)childDup);
				item.DuplicateInto(childDup, duplicateMapping);
			}

			// Scalars are copied through the target's setters, so the target's read-only guard
			// applies and its explicitly-set flags turn on only where the values differ.
			root.Guid = Guid;

			foreach (var item in SettingCategories)
			{
				var childDup = duplicateMapping[item];
				root.SettingCategories.Add((BundleSettingCategory)childDup);
				item.DuplicateInto(childDup, duplicateMapping);
			}

			root.MetadataModelName = MetadataModelName;
			root.MetadataInstanceName = MetadataInstanceName;
			root.MainLogo = MainLogo;
			root.VersionMajor = VersionMajor;
			root.VersionMinor = VersionMinor;
			root.VersionBuild = VersionBuild;
			root.VersionRevision = VersionRevision;
		}

		/// <summary>
		/// Creates a new instance of this type with the same members populated
		/// and the given parentItem.
		/// </summary>
		/// <param name="parentItem">The new parent item.</param>
		/// <returns>A new instance of this type with the same members populated as this instance.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Only the mapping's PropertyName and XmlElementName are carried over. The husk's
			// properties and collections keep the defaults from InitializeAstNode until
			// DuplicateInto fills them.
			return new BundleRoot(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
		}

		/// <summary>
		/// Gets the JSON metadata for this instance.
		/// </summary>
		/// <param name="builder">JSON string builder.</param>
		/// <param name="overrideProperties">Optional dictionary of property/expression mappings to override emitted JSON metadata.</param>
		/// <param name="includeLeadingComma">Output flag specifying if a leading comma 'create x' should be emitted.</param>
		/// <param name="includeGuid">Flag specifying if the Guid should be included when the 'model' type children item is serialized.</param>
		/// <param name="includeScopedName">Flag specifying if the Scoped name should be included when the item is a reference.</param>
		/// <param name="camelCaseNames">Flag specifying whether to output property names and scoped names using camel casing.</param>
		/// <param name="includeObjectType">Flag specifying whether to include the model type for children items.</param>
		/// <param name="includeDefaultValues">Flag specifying whether to include default value properties.</param>
		/// <param name="includeNullValues">Flag specifying if properties with null values should be included in the output.</param>
		/// <param name="includeEmptyCollections">Flag specifying if count==0 collections should be included in the output.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			// Each property after the base's output is written with a leading comma when
			// includeLeadingComma is true, and then sets the flag to true. Passing the flag by ref
			// carries comma placement across the base's output and this class's output.
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			// Collections are written when they are non-empty or when includeEmptyCollections is
			// set. Each one becomes a JSON array whose items are written by
			// JsonEmitter.ProcessJsonPropertyList, and the array is closed on its own line.
			if (includeEmptyCollections || Files.Count > 0)
			{
				builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "files" : "Files");
				builder.AppendLine();
				includeLeadingComma = true;
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, Files);
				builder.AppendLine("]");
			}
			if (includeEmptyCollections || ExtensionPointCategories.Count > 0)
			{
				builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "extensionPointCategories" : "ExtensionPointCategories");
				builder.AppendLine();
				includeLeadingComma = true;
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, ExtensionPointCategories);
				builder.AppendLine("]");
			}
			// The Guid is left out while it equals the empty Guid, unless includeDefaultValues is
			// set. When written, it appears as a quoted string.
			if (!(Guid == default(System.Guid)) || includeDefaultValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "guid" : "Guid", "\"" + Guid.ToString() + "\"");
				includeLeadingComma = true;
			}
			if (includeEmptyCollections || SettingCategories.Count > 0)
			{
				builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "settingCategories" : "SettingCategories");
				builder.AppendLine();
				includeLeadingComma = true;
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, SettingCategories);
				builder.AppendLine("]");
			}
			// Null strings are left out unless includeNullValues is set, in which case they are
			// written as a bare null. Non-null strings are quoted after JsonEscape.
			if (MetadataModelName != null || includeNullValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "metadataModelName" : "MetadataModelName", MetadataModelName == null ? "null" : "\"" + MetadataModelName.ToString().JsonEscape() + "\"");
				includeLeadingComma = true;
			}
			if (MetadataInstanceName != null || includeNullValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "metadataInstanceName" : "MetadataInstanceName", MetadataInstanceName == null ? "null" : "\"" + MetadataInstanceName.ToString().JsonEscape() + "\"");
				includeLeadingComma = true;
			}
			if (MainLogo != null || includeNullValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "mainLogo" : "MainLogo", MainLogo == null ? "null" : "\"" + MainLogo.ToString().JsonEscape() + "\"");
				includeLeadingComma = true;
			}
			// Example: VersionMajor 5 with includeDefaultValues false is skipped. VersionMajor 6,
			// with camelCaseNames and a property already written, yields a comma followed by
			// "versionMajor": 6, unquoted.
			if (!(VersionMajor == 5) || includeDefaultValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionMajor" : "VersionMajor", VersionMajor.ToString(CultureInfo.InvariantCulture));
				includeLeadingComma = true;
			}
			if (!(VersionMinor == 0) || includeDefaultValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionMinor" : "VersionMinor", VersionMinor.ToString(CultureInfo.InvariantCulture));
				includeLeadingComma = true;
			}
			if (!(VersionBuild == 0) || includeDefaultValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionBuild" : "VersionBuild", VersionBuild.ToString(CultureInfo.InvariantCulture));
				includeLeadingComma = true;
			}
			if (!(VersionRevision == 0) || includeDefaultValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "versionRevision" : "VersionRevision", VersionRevision.ToString(CultureInfo.InvariantCulture));
				includeLeadingComma = true;
			}
		}

		/// <summary>
		/// Gets the chain of reflection objects for an XML parse path by parsing each of the elements in the provided string.
		/// </summary>
		/// <param name="input">The string to be parsed, with periods ('.') indicating new sub-properties</param>
		/// <returns>
		/// A chain of reflection objects: either PropertyInfos, or Types for list properties.
		/// </returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// A path must start at the Biml element; anything else yields null, and a null input
			// throws NullReferenceException. Example: Biml/Files/File/Name becomes
			// Files/File/Name, splits into Files and File/Name, then into File and Name, and Name
			// is handed to BundleFileEntry.GetReflectionInfoFromXmlParsePath.
			if (input.StartsWith("Biml/", StringComparison.Ordinal))
			{
				input = input.Substring(5);
			}
			else if (input == "Biml")
			{
				// The bare root path maps to the BundleRoot type itself.
				return typeof(BundleRoot);
			}
			else
			{
				return null;
			}
			var separatorIndex = input.IndexOf("/", StringComparison.Ordinal);
			// A single segment names a property of this class and returns its PropertyInfo. An
			// unknown single segment falls through to the base lookup at the end.
			if (separatorIndex < 0)
			{
				if (input == "Files")
                {
                    return typeof(BundleRoot).GetProperty("Files");
                }
				if (input == "ExtensionPointCategories")
                {
                    return typeof(BundleRoot).GetProperty("ExtensionPointCategories");
                }
				if (input == "Guid")
                {
                    return typeof(BundleRoot).GetProperty("Guid");
                }
				if (input == "SettingCategories")
                {
                    return typeof(BundleRoot).GetProperty("SettingCategories");
                }
				if (input == "MetadataModelName")
                {
                    return typeof(BundleRoot).GetProperty("MetadataModelName");
                }
				if (input == "MetadataInstanceName")
                {
                    return typeof(BundleRoot).GetProperty("MetadataInstanceName");
                }
				if (input == "MainLogo")
                {
                    return typeof(BundleRoot).GetProperty("MainLogo");
                }
				if (input == "VersionMajor")
                {
                    return typeof(BundleRoot).GetProperty("VersionMajor");
                }
				if (input == "VersionMinor")
                {
                    return typeof(BundleRoot).GetProperty("VersionMinor");
                }
				if (input == "VersionBuild")
                {
                    return typeof(BundleRoot).GetProperty("VersionBuild");
                }
				if (input == "VersionRevision")
                {
                    return typeof(BundleRoot).GetProperty("VersionRevision");
                }
			}
			else
			{
				// With two or more segments, the first must be a wrapper name and the next the
				// entry element name. A path of exactly wrapper plus entry returns the child type,
				// and anything deeper is passed to that child type's own lookup.
				string subPath1 = input.Substring(0, separatorIndex);
				string subPath2 = input.Substring(separatorIndex + 1);
				
				if (subPath1 == "Files")
				{
					var separatorIndex1 = subPath2.IndexOf("/", StringComparison.Ordinal);
					if (separatorIndex1 < 0)
					{
				        if (subPath2 == "File")
                        {
                            return typeof(BundleFileEntry);
                        }
					}
					else
					{
						subPath1 = subPath2.Substring(0, separatorIndex1);
						subPath2 = subPath2.Substring(separatorIndex1 + 1);

				        if (subPath1 == "File")
                        {
                            return BundleFileEntry.GetReflectionInfoFromXmlParsePath(subPath2);
                        }
					}
				}
				if (subPath1 == "ExtensionPointCategories")
				{
					var separatorIndex1 = subPath2.IndexOf("/", StringComparison.Ordinal);
					if (separatorIndex1 < 0)
					{
				        // Both category wrappers use the element name Category, so the wrapper
				        // segment is what tells the two child types apart.
				        if (subPath2 == "Category")
                        {
                            return typeof(BundleExtensionPointCategory);
                        }
					}
					else
					{
						subPath1 = subPath2.Substring(0, separatorIndex1);
						subPath2 = subPath2.Substring(separatorIndex1 + 1);

				        if (subPath1 == "Category")
                        {
                            return BundleExtensionPointCategory.GetReflectionInfoFromXmlParsePath(subPath2);
                        }
					}
				}
				if (subPath1 == "SettingCategories")
				{
					var separatorIndex1 = subPath2.IndexOf("/", StringComparison.Ordinal);
					if (separatorIndex1 < 0)
					{
				        if (subPath2 == "Category")
                        {
                            return typeof(BundleSettingCategory);
                        }
					}
					else
					{
						subPath1 = subPath2.Substring(0, separatorIndex1);
						subPath2 = subPath2.Substring(separatorIndex1 + 1);

				        if (subPath1 == "Category")
                        {
                            return BundleSettingCategory.GetReflectionInfoFromXmlParsePath(subPath2);
                        }
					}
				}
			}
			// Unmatched paths go to the base with the Biml prefix already removed.
			return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);
		}

		/// <summary>
		/// Gets the reflection property info for all PotentialParent properties on BundleRoot.
		/// </summary>
		/// <returns>Reflection property info for all PotentialParent properties.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// BundleRoot has no PotentialParent properties. A new empty list is returned on each
			// call.
			return new List<PropertyInfo>();
		}

		#region Equality Checks

		public override bool StructureEquals(object value)
		{
			// Any value that is not a BundleRoot, including null, compares as unequal.
			BundleRoot typed = value as BundleRoot;

			return typed != null && StructureEquals(typed);
		}

		/// <summary>
		/// Compares in a fixed order and stops at the first difference. Children are compared
		/// position by position, so the same items in a different order are unequal. Identical
		/// references short-circuit, and a null entry in this root's list is unequal to a non-null
		/// one.
		/// </summary>
		private bool StructureEquals(BundleRoot value)
		{
			if (!base.StructureEquals(value))
			{
				return false;
			}

			if (Files.Count != value.Files.Count)
			{
				return false;
			}

			for (int i = 0; i < Files.Count; i++)
			{
				if (!ReferenceEquals(Files[i], value.Files[i]))
				{
					if (ReferenceEquals(Files[i], null) || !Files[i].StructureEquals(value.Files[i]))
					{
						return false;
					}
				}
			}

			if (ExtensionPointCategories.Count != value.ExtensionPointCategories.Count)
			{
				return false;
			}

			for (int i = 0; i < ExtensionPointCategories.Count; i++)
			{
				if (!ReferenceEquals(ExtensionPointCategories[i], value.ExtensionPointCategories[i]))
				{
					if (ReferenceEquals(ExtensionPointCategories[i], null) || !ExtensionPointCategories[i].StructureEquals(value.ExtensionPointCategories[i]))
					{
						return false;
					}
				}
			}

			if (Guid != value.Guid)
			{
				return false;
			}

			if (SettingCategories.Count != value.SettingCategories.Count)
			{
				return false;
			}

			for (int i = 0; i < SettingCategories.Count; i++)
			{
				if (!ReferenceEquals(SettingCategories[i], value.SettingCategories[i]))
				{
					if (ReferenceEquals(SettingCategories[i], null) || !SettingCategories[i].StructureEquals(value.SettingCategories[i]))
					{
						return false;
					}
				}
			}

			// Strings use value equality, and null equals only null.
			if (MetadataModelName != value.MetadataModelName)
			{
				return false;
			}

			if (MetadataInstanceName != value.MetadataInstanceName)
			{
				return false;
			}

			if (MainLogo != value.MainLogo)
			{
				return false;
			}

			if (VersionMajor != value.VersionMajor)
			{
				return false;
			}

			if (VersionMinor != value.VersionMinor)
			{
				return false;
			}

			if (VersionBuild != value.VersionBuild)
			{
				return false;
			}

			if (VersionRevision != value.VersionRevision)
			{
				return false;
			}

			return true;
		}

		#endregion
		#region Serialization Support
		/// <summary>
		/// Gets a custom string representation of the type this item represents.
		/// </summary>
		public static string FriendlyTypeNameStatic 
		{ 
			get 
			{ 
				// Fixed name that FriendlyTypeName also returns; it is the same as the class name.
				return "BundleRoot"; 
			} 
		}

		/// <summary>
		/// Gets a custom string representation of the type this item represents.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName 
		{ 
			get 
			{ 
				return FriendlyTypeNameStatic; 
			} 
		}

		/// <summary>
		/// Gathers the base's references first, then each child's, in the order Files,
		/// ExtensionPointCategories, SettingCategories. Duplicate entries are kept.
		/// </summary>
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			var referenceItems = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

			referenceItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

			foreach (var item in Files)
			{
				referenceItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}

			foreach (var item in ExtensionPointCategories)
			{
				referenceItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}

			foreach (var item in SettingCategories)
			{
				referenceItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}
			return referenceItems;
		}
		#endregion
		#region IRootItem Members

		/// <summary>
		/// Gets the root item type used when copying children.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public Type TierFilteredRootItemType
		{
			get { return typeof(TierFilteredBundleRoot); }
		}

		/// <summary>
		/// Adds a child node to the root.
		/// </summary>
		/// <param name="frameworkItem">The child to add to the root.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void AddRootNode(IFrameworkItem frameworkItem)
		{
			// Routes by runtime type, and the first cast that matches wins. An item of any other
			// type, or null, is ignored without error.
			var frameworkItemBundleFileEntry = frameworkItem as BundleFileEntry;
			var frameworkItemBundleExtensionPointCategory = frameworkItem as BundleExtensionPointCategory;
			var frameworkItemBundleSettingCategory = frameworkItem as BundleSettingCategory;

			if (frameworkItemBundleFileEntry != null)
			{
				Files.Add(frameworkItemBundleFileEntry);
			}
			else if (frameworkItemBundleExtensionPointCategory != null)
			{
				ExtensionPointCategories.Add(frameworkItemBundleExtensionPointCategory);
			}
			else if (frameworkItemBundleSettingCategory != null)
			{
				SettingCategories.Add(frameworkItemBundleSettingCategory);
			}
		}

		/// <summary>
		/// Removes the given child node.
		/// </summary>
		/// <param name="frameworkItem">The child to remove.</param>
		/// <returns>True if the remove operation succeeded.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool RemoveRootNode(IFrameworkItem frameworkItem)
		{
			// Returns the collection's own Remove result, so an item that is not present yields
			// false, as does any unsupported type.
			var frameworkItemBundleFileEntry = frameworkItem as BundleFileEntry;
			if (frameworkItemBundleFileEntry != null)
			{
				return Files.Remove(frameworkItemBundleFileEntry);
			}
			var frameworkItemBundleExtensionPointCategory = frameworkItem as BundleExtensionPointCategory;
			if (frameworkItemBundleExtensionPointCategory != null)
			{
				return ExtensionPointCategories.Remove(frameworkItemBundleExtensionPointCategory);
			}
			var frameworkItemBundleSettingCategory = frameworkItem as BundleSettingCategory;
			if (frameworkItemBundleSettingCategory != null)
			{
				return SettingCategories.Remove(frameworkItemBundleSettingCategory);
			}
			return false;
		}

		/// <summary>
		/// Determines whether the object provided is a root collection property object.
		/// </summary>
		/// <param name="collection">Collection object.</param>
		/// <returns>Value indicating whether the object provided is an object of a root collection property.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool IsRootCollection(object collection)
		{
			// Compares by reference against the three live collections. A different list holding
			// the same items does not match.
			return collection == Files || collection == ExtensionPointCategories || collection == SettingCategories;
		}

		/// <summary>
		/// Gets a value indicating if the provided type is a potential root collection type.
		/// </summary>
		/// <param name="type">The type of an item.</param>
		/// <returns>Value indicating if type provided is a potential root collection type.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static bool IsRootCollectionObjectType(Type type)
		{
			// Uses IsAssignableFrom, so derived types count. GetRootCollectionName(Type) matches
			// exact types only, so a derived type passes here but gets null there.
			return typeof(BundleFileEntry).IsAssignableFrom(type) || typeof(BundleExtensionPointCategory).IsAssignableFrom(type) || typeof(BundleSettingCategory).IsAssignableFrom(type);
		}

		/// <summary>
		/// Gets a value indicating if the provided item is a root collection item.
		/// </summary>
		/// <param name="frameworkItem">The framework item.</param>
		/// <returns>Value indicating if the provided item is a root collection item.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
		{
			return GetRootCollectionName(frameworkItem) != null;
		}

		/// <summary>
		/// Gets the name of the collection that the provided object belongs to.
		/// </summary>
		/// <param name="frameworkItem">The collection object, i.e. item in ConnectionManagersCollection.</param>
		/// <returns>The name of the collection property name of the object.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetRootCollectionName(IFrameworkItem frameworkItem)
		{
			// Uses is, which accepts derived instances and returns false for null, so null falls
			// through to the final null.
			if (frameworkItem is BundleFileEntry)
			{
				return "Files";
			}

			if (frameworkItem is BundleExtensionPointCategory)
			{
				return "ExtensionPointCategories";
			}

			if (frameworkItem is BundleSettingCategory)
			{
				return "SettingCategories";
			}

			return null;
		}

		/// <summary>
		/// Gets the name of the collection that the provided object belongs to.
		/// </summary>
		/// <param name="type">Type of root collection object.</param>
		/// <returns>The name of the collection property name of the object.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetRootCollectionName(Type type)
		{
			if (type == typeof(BundleFileEntry))
			{
				return "Files";
			}

			if (type == typeof(BundleExtensionPointCategory))
			{
				return "ExtensionPointCategories";
			}

			if (type == typeof(BundleSettingCategory))
			{
				return "SettingCategories";
			}

			return null;
		}

        /// <summary>
        /// Gets the potential root item type that can be linked to using LTuple-Property.
        /// </summary>
        /// <param name="collectionName">The name of the root collection, i.e. "Databases".</param>
        /// <param name="elementName">The name of the element, i.e. "Database".</param>
        /// <returns>Type of the element contained in the collection.</returns>
        public Type GetRootItemType(string collectionName, string elementName)
        {
			// The element name alone is ambiguous, since both category collections use Category;
			// the collection name decides the type. Example: SettingCategories with Category gives
			// BundleSettingCategory, while Files with Category gives null.
			if (collectionName == "Files")
			{
				if (elementName == "File")
				{
					return typeof(BundleFileEntry);
				}
			}
			else if (collectionName == "ExtensionPointCategories")
			{
				if (elementName == "Category")
				{
					return typeof(BundleExtensionPointCategory);
				}
			}
			else if (collectionName == "SettingCategories")
			{
				if (elementName == "Category")
				{
					return typeof(BundleSettingCategory);
				}
			}
            return null;
		}

	    /// <summary>
		/// Gets the XSD name of the root node for root <see cref="IFrameworkItem"/> instances.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string RootItemXsdName
		{
			get
			{
				return "Bundle";
			}
		}

		/// <summary>
        /// Resolves the supplied object type from a custom alias to the actual class name. E.g. "ADO.NET Source" will return "Ixvatro.Hadron.CoreLowerer.SSISLowerer.SsisAdoNetSource"
        /// </summary>
        /// <param name="friendlyTypeName">The friendly name of the object type.</param>
        /// <returns>Type of the IFrameworkItem.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
            string typeName;
			// Unknown names, including names that are already fully qualified, are returned
			// unchanged. A null name throws ArgumentNullException from the dictionary lookup.
			if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out typeName))
			{
			    return typeName;
			}

			return friendlyTypeName;
		}
		/// <summary>
		/// Gets properties that house the friendly types. 
		/// </summary>
		/// <returns>List of properties that house the friendly types.</returns>
		public static Dictionary<string, string> GetFriendlyTypeNames()
		{
			// Returns the shared static dictionary itself, so any change a caller makes to it also
			// affects ResolveFriendlyTypeName.
			return _friendlyTypeNameMapping;
		}
		/// <summary>
		/// Holds one alias, which maps the short class name of BundleSettingCategory to its
		/// namespace-qualified name.
		/// </summary>
		private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string>() {{"BundleSettingCategory", "Ixvatro.Flow.FlowFramework.Bundles.BundleSettingCategory"}};
		#endregion
		#region Parser

		/// <summary>
		/// Created in InitializeAstNode. Duplicate relies on it to build the mapping from source
		/// items to their duplicates.
		/// </summary>
		public SymbolTable SymbolTable { get; private set; }

		/// <summary>
		/// Parse the root.
		/// </summary>
		/// <param name="context">The parser context.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void Parse(ParserContext context)
		{
			// Only the context's own item is parsed. A context aimed at another item makes this
			// call a no-op.
			if (context.FrameworkItem != this)
			{
				return;
			}

			Parse(context.XElement, context);
		}

		protected override void ParseAttribute(XAttribute attribute, ParserContext context)
		{
			// Each recognised attribute sets its property through the setter, so parsed values
			// become explicitly set when they differ from the defaults. The attribute is then
			// annotated with this root and the property name, and handling stops there.
			if (attribute.Name == "Guid")  //-V3095
			{
				// A Guid string that the System.Guid constructor cannot read is ignored, leaving
				// the previous Guid in place, but the attribute is still annotated.
				try
				{
					Guid = new System.Guid(attribute.Value);
				}
				catch (Exception)
				{
				}

				attribute.AddAnnotation(this);
				attribute.AddAnnotation("Guid");
				return;
			}
			if (attribute.Name == "MainLogo")  //-V3095
			{
				// The raw attribute value is stored as is. An attribute present with an empty
				// value yields the empty string rather than null.
				MainLogo = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("MainLogo");
				return;
			}
			if (attribute.Name == "MetadataInstanceName")  //-V3095
			{
				MetadataInstanceName = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("MetadataInstanceName");
				return;
			}
			if (attribute.Name == "MetadataModelName")  //-V3095
			{
				MetadataModelName = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("MetadataModelName");
				return;
			}
			if (attribute.Name == "VersionBuild")  //-V3095
			{
				int i;
				// int.TryParse leaves the current value on failure. Example: VersionBuild set to
				// abc keeps 0, while 12 sets 12 and flags it as explicitly set.
				if (int.TryParse(attribute.Value, out i))
				{
					VersionBuild = i;
				}
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("VersionBuild");
				return;
			}
			if (attribute.Name == "VersionMajor")  //-V3095
			{
				int i;
				// Example: VersionMajor set to 5 parses, but equals the default, so the setter
				// sees no change and the flag stays false.
				if (int.TryParse(attribute.Value, out i))
				{
					VersionMajor = i;
				}
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("VersionMajor");
				return;
			}
			if (attribute.Name == "VersionMinor")  //-V3095
			{
				int i;
				if (int.TryParse(attribute.Value, out i))
				{
					VersionMinor = i;
				}
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("VersionMinor");
				return;
			}
			if (attribute.Name == "VersionRevision")  //-V3095
			{
				int i;
				if (int.TryParse(attribute.Value, out i))
				{
					VersionRevision = i;
				}
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("VersionRevision");
				return;
			}
			// Attributes not handled here, such as inherited ones, go to the base.
			base.ParseAttribute(attribute, context);
		}

		protected override void ParseChild(XElement child, ParserContext context)
		{
			// Wrappers are matched in the language's default namespace. Inside each wrapper, only
			// elements with the expected local name become items; other elements are skipped
			// without error.
			if (child.Name == XName.Get("ExtensionPointCategories", context.LanguageSettings.DefaultXmlNamespace))
			{
				int index = 0;
				foreach (XElement xChild in child.Elements())
				{
					if (xChild.Name == XName.Get("Category", context.LanguageSettings.DefaultXmlNamespace))
					{
						BundleExtensionPointCategory frameworkItem = new BundleExtensionPointCategory(this);
						frameworkItem.BimlFile = context.BimlFile;
						// index counts only matching elements, so XmlMapping.Index is the item's
						// position among Category entries, not among all nodes in the wrapper.
						frameworkItem.XmlMapping.Index = index++;					
						frameworkItem.XmlMapping.PropertyName = "ExtensionPointCategories";
						frameworkItem.XmlMapping.FlowFile = context.BimlFile;
						frameworkItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						
						ParserContext newContext = context.CreateSubContext(xChild, frameworkItem);

						// Parsing into the item before it is added means it is already populated,
						// including its name, when Add runs.
						frameworkItem.ParseInto(newContext);
						ExtensionPointCategories.Add(frameworkItem);
					}
				}
			}
			else if (child.Name == XName.Get("Files", context.LanguageSettings.DefaultXmlNamespace))
			{
				int index = 0;
				foreach (XElement xChild in child.Elements())
				{
					// Same steps for File entries. The mapping index counts only File elements.
					if (xChild.Name == XName.Get("File", context.LanguageSettings.DefaultXmlNamespace))
					{
						BundleFileEntry frameworkItem = new BundleFileEntry(this);
						frameworkItem.BimlFile = context.BimlFile;
						frameworkItem.XmlMapping.Index = index++;					
						frameworkItem.XmlMapping.PropertyName = "Files";
						frameworkItem.XmlMapping.FlowFile = context.BimlFile;
						frameworkItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						
						ParserContext newContext = context.CreateSubContext(xChild, frameworkItem);

						frameworkItem.ParseInto(newContext);
						Files.Add(frameworkItem);
					}
				}
			}
			else if (child.Name == XName.Get("SettingCategories", context.LanguageSettings.DefaultXmlNamespace))
			{
				int index = 0;
				foreach (XElement xChild in child.Elements())
				{
					// Same steps for setting categories, whose elements are also named Category;
					// the wrapper name keeps them apart from extension point categories.
					if (xChild.Name == XName.Get("Category", context.LanguageSettings.DefaultXmlNamespace))
					{
						BundleSettingCategory frameworkItem = new BundleSettingCategory(this);
						frameworkItem.BimlFile = context.BimlFile;
						frameworkItem.XmlMapping.Index = index++;					
						frameworkItem.XmlMapping.PropertyName = "SettingCategories";
						frameworkItem.XmlMapping.FlowFile = context.BimlFile;
						frameworkItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
						
						ParserContext newContext = context.CreateSubContext(xChild, frameworkItem);

						frameworkItem.ParseInto(newContext);
						SettingCategories.Add(frameworkItem);
					}
				}
			}
			else
			{
				// Any other child element is left to the base.
				base.ParseChild(child, context);
			}
		}
		#endregion

		/// <summary>
		/// The ...DefaultValue properties mirror the initial values in InitializeAstNode and the
		/// defaults that GetJson and GetBimlAttributeFragment skip; a change to one must be made to
		/// all three.
		/// </summary>
		public static System.Guid GuidDefaultValue
		{
			get
			{
				return default(System.Guid);
			}
		}
		public static string MetadataModelNameDefaultValue
		{
			get
			{
				return default(string);
			}
		}
		public static string MetadataInstanceNameDefaultValue
		{
			get
			{
				return default(string);
			}
		}
		public static string MainLogoDefaultValue
		{
			get
			{
				return default(string);
			}
		}
		public static int VersionMajorDefaultValue
		{
			get
			{
				return 5;
			}
		}
		public static int VersionMinorDefaultValue
		{
			get
			{
				return 0;
			}
		}
		public static int VersionBuildDefaultValue
		{
			get
			{
				return 0;
			}
		}
		public static int VersionRevisionDefaultValue
		{
			get
			{
				return 0;
			}
		}
		/// <summary>
		/// Looks properties up by exact name and falls back to NamedBundleItem for inherited ones.
		/// Collection properties have no entry here and also fall through to the base.
		/// </summary>
		public static object GetDefaultValue(string propertyName)
		{
			if (propertyName == "Guid")
			{
				return GuidDefaultValue;
			}
			if (propertyName == "MetadataModelName")
			{
				return MetadataModelNameDefaultValue;
			}
			if (propertyName == "MetadataInstanceName")
			{
				return MetadataInstanceNameDefaultValue;
			}
			if (propertyName == "MainLogo")
			{
				return MainLogoDefaultValue;
			}
			if (propertyName == "VersionMajor")
			{
				return VersionMajorDefaultValue;
			}
			if (propertyName == "VersionMinor")
			{
				return VersionMinorDefaultValue;
			}
			if (propertyName == "VersionBuild")
			{
				return VersionBuildDefaultValue;
			}
			if (propertyName == "VersionRevision")
			{
				return VersionRevisionDefaultValue;
			}
			return NamedBundleItem.GetDefaultValue(propertyName);
		}
		/// <summary>
		/// The cast unboxes, so T must be the exact stored type. GetDefaultValue&lt;int&gt; for
		/// VersionMajor gives 5, while GetDefaultValue&lt;long&gt; throws InvalidCastException.
		/// </summary>
		public static T GetDefaultValue<T>(string propertyName)
		{
			return (T)GetDefaultValue(propertyName);
		}
		#region IBimlFragmentProvider Members

		/// <summary>
		/// Apends a fragment of Biml for this instance to the output.
		/// </summary>
		/// <param name="builder">Build to add biml string to.</param>
		/// <param name="indentCount">Number of indent levels</param>
		/// <param name="includeDefaultNamespace">Value indicating whether to add the default namespace</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			// Writes the opening tag, then the attributes, then the namespace declaration when
			// asked. With no child nodes, the element is written as a self-closing tag.
			var elementTag = GetSchemaLocalName();

			builder.Append(indentCount, "<{0}", elementTag);

			// Attributes need to be output first
			GetBimlAttributeFragment(builder);

			// Child items are written with includeDefaultNamespace false, so only the outermost
			// fragment declares the schema namespace and its children inherit it.
			if (includeDefaultNamespace) { builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\""); }

			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			// Children are written one indent level deeper, and the closing tag returns to
			// indentCount.
			builder.AppendLine(indentCount, "</{0}>", elementTag);
		}
  
		/// <summary>
		/// Gets a biml fragment representing all REAL XML ATTRIBUTE mapped properties.
		/// If there is a XElement siting for this item, the attribute will be updated,
		/// if missing, the attribute will be added, if null, the attribute fragment will
		/// be excluded.
		/// </summary>
		/// <param name="builder">Build to add biml string to.</param>
		protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
		{
			// Each attribute is written only when it differs from its default, unlike the XML
			// emitters, which go by the explicitly-set flags. Example: VersionMajor changed from 5
			// to 6 and back to 5 is flagged as set, yet it is left out here.
			base.GetBimlAttributeFragment(builder);
			if (Guid != default(System.Guid))
			{
				builder.Append(" Guid=\"{0}\"", UnencodedXml.EscapeXmlAttribute(Guid.ToString()));
			}
			if (MetadataModelName != null)
			{
				builder.Append(" MetadataModelName=\"{0}\"", UnencodedXml.EscapeXmlAttribute((MetadataModelName == null ? string.Empty : MetadataModelName.ToString())));
			}
			if (MetadataInstanceName != null)
			{
				builder.Append(" MetadataInstanceName=\"{0}\"", UnencodedXml.EscapeXmlAttribute((MetadataInstanceName == null ? string.Empty : MetadataInstanceName.ToString())));
			}
			if (MainLogo != null)
			{
				builder.Append(" MainLogo=\"{0}\"", UnencodedXml.EscapeXmlAttribute((MainLogo == null ? string.Empty : MainLogo.ToString())));
			}
			// Example: VersionMajor 6 appends VersionMajor="6", while 5 appends nothing.
			if (VersionMajor != 5)
			{
				builder.Append(" VersionMajor=\"{0}\"", UnencodedXml.EscapeXmlAttribute(VersionMajor.ToString(CultureInfo.InvariantCulture)));
			}
			if (VersionMinor != 0)
			{
				builder.Append(" VersionMinor=\"{0}\"", UnencodedXml.EscapeXmlAttribute(VersionMinor.ToString(CultureInfo.InvariantCulture)));
			}
			if (VersionBuild != 0)
			{
				builder.Append(" VersionBuild=\"{0}\"", UnencodedXml.EscapeXmlAttribute(VersionBuild.ToString(CultureInfo.InvariantCulture)));
			}
			if (VersionRevision != 0)
			{
				builder.Append(" VersionRevision=\"{0}\"", UnencodedXml.EscapeXmlAttribute(VersionRevision.ToString(CultureInfo.InvariantCulture)));
			}
		}  
		/// <summary>
		/// Gets a biml fragment of this item's contained REAL XML ELEMENT mapped
		/// children to the output string builder.
		/// </summary>
		/// <param name="builder">AstFormattable string builder.</param>
		/// <param name="indentCount">Number of indents.</param>
		/// <returns>True is any elements were added.</returns>
		protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
			// Returns true when the base or any wrapper wrote something. Empty collections produce
			// no wrapper element at all.
			var returnValue = base.GetBimlChildFragment(builder, indentCount);

			if (Files.Count() > 0)
			{
				returnValue = true;
				// The wrappers appear in the order Files, ExtensionPointCategories,
				// SettingCategories, with each item one indent level inside its wrapper.
				builder.AppendLine(indentCount, "<Files>");
				foreach (var item in Files)
				{
					item.GetBimlFragment(builder, indentCount + 1, false);
				}
				builder.AppendLine(indentCount, "</Files>");
			}
			if (ExtensionPointCategories.Count() > 0)
			{
				returnValue = true;
				builder.AppendLine(indentCount, "<ExtensionPointCategories>");
				foreach (var item in ExtensionPointCategories)
				{
					item.GetBimlFragment(builder, indentCount + 1, false);
				}
				builder.AppendLine(indentCount, "</ExtensionPointCategories>");
			}
			if (SettingCategories.Count() > 0)
			{
				returnValue = true;
				builder.AppendLine(indentCount, "<SettingCategories>");
				foreach (var item in SettingCategories)
				{
					item.GetBimlFragment(builder, indentCount + 1, false);
				}
				builder.AppendLine(indentCount, "</SettingCategories>");
			}
			return returnValue;
		}
  
		/// <summary>
		/// Determines whether this item has any REAL XML ELEMENT mapped children.
		/// </summary>
		/// <returns>True if any children items exist.</returns>
		protected override bool HasAnyBimlChildNodes()
		{
			// Must stay in agreement with GetBimlChildFragment, because GetBimlFragment uses it to
			// decide on a self-closing tag.
			return Files.Count() > 0 || ExtensionPointCategories.Count() > 0 || SettingCategories.Count() > 0 || base.HasAnyBimlChildNodes();
		}
		#endregion

		void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			// The explicit interface member forwards to the base implementation.
			base.ForceNotifyPropertyChanged(propertyName);
		}
	}
}
