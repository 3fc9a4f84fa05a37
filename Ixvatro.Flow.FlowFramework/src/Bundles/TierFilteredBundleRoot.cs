/*
 * Presents a BundleRoot through a tier filter. Scalar members such as Guid, the version numbers,
 * the metadata names and ObjectTag are read straight from the wrapped root. The symbol table and
 * the Files, ExtensionPointCategories and SettingCategories collections are wrapped in
 * tier-filtered views instead. Each view is built on first access with the current Tier, and the
 * Tier setter pushes later changes into views already built, so Tier may be set before or after
 * the views are read. GetBimlFragment writes the root as an XML element, reading its children
 * through those filtered views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Utility.Common;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets code in another application domain use this object
	/// through a proxy.
	/// </summary>
	public class TierFilteredBundleRoot : MarshalByRefObject, ITierFilteredRootItem
	{
		/// <summary>
		/// The wrapped root that every delegating member and every filtered view reads from.
		/// </summary>
		private BundleRoot _bundleRoot;
		/// <summary>
		/// Starts at 0 until the setter runs, and is copied into each view when that view is
		/// created.
		/// </summary>
		private int _tier;

		#region constructors
		public TierFilteredBundleRoot(IRootItem rootItem)
		{
			InitializeAstNode(rootItem);
		}

		private void InitializeAstNode(IRootItem rootItem)
		{
			// The as cast leaves _bundleRoot null when rootItem is not a BundleRoot, so the
			// delegating members expect a BundleRoot to be passed in.
			_bundleRoot = rootItem as BundleRoot;
		}
		#endregion // constructors

		#region //// ITierFilteredRootItem ////
		public IRootItem RootItem
		{
			// Returns the wrapped root itself, without tier filtering.
			get { return _bundleRoot; }
		}
		#endregion // //// ITierFilteredRootItem ////

		private TierFilteredSymbolTable _symbolTable;

		public TierFilteredSymbolTable SymbolTable
		{
			get
			{
				// Built once on first read from the wrapped root's symbol table, taking whatever
				// Tier holds at that moment.
				if (_symbolTable == null)
				{
					_symbolTable = new TierFilteredSymbolTable(this._bundleRoot.SymbolTable) { Tier = this.Tier };
				}

				return _symbolTable;
			}
		}

		public int Tier
		{
			get { return _tier; }
			set
			{
				// An unchanged value returns at once, so no view is touched.
				if (_tier == value) 
					return;

				_tier = value;

				// Only views that already exist need the new tier here. Views created later read
				// Tier in their initializers.
				if (_symbolTable != null)
				{
					_symbolTable.Tier = _tier;
				}

				if (_files != null)
				{
					_files.Tier = _tier;
				}

				if (_extensionPointCategories != null)
				{
					_extensionPointCategories.Tier = _tier;
				}

				if (_settingCategories != null)
				{
					_settingCategories.Tier = _tier;
				}
			}
		}

		#region //// Files ////
		private TierFilteredVulcanCollection<BundleFileEntry> _files;

		public TierFilteredVulcanCollection<BundleFileEntry> Files
		{
			get
			{
				// Created on first read, which includes the Count checks in GetBimlFragment, so
				// writing the fragment builds this view.
				if (_files == null)
				{
					_files = new TierFilteredVulcanCollection<BundleFileEntry>(this._bundleRoot.Files) { Tier = this.Tier };
				}

				return _files;
			}
		}
		#endregion  // //// Files ////
		#region //// ExtensionPointCategories ////
		private TierFilteredVulcanCollection<BundleExtensionPointCategory> _extensionPointCategories;

		public TierFilteredVulcanCollection<BundleExtensionPointCategory> ExtensionPointCategories
		{
			get
			{
				if (_extensionPointCategories == null)
				{
					// Same lazy pattern as Files: created once, then kept in step by the Tier
					// setter.
					_extensionPointCategories = new TierFilteredVulcanCollection<BundleExtensionPointCategory>(this._bundleRoot.ExtensionPointCategories) { Tier = this.Tier };
				}

				return _extensionPointCategories;
			}
		}
		#endregion  // //// ExtensionPointCategories ////
		#region //// Guid ////
		public Guid Guid
		{
			get
			{
				return this._bundleRoot.Guid;
			}
		}
		#endregion // //// Guid ////
		#region //// SettingCategories ////
		private TierFilteredVulcanCollection<BundleSettingCategory> _settingCategories;

		public TierFilteredVulcanCollection<BundleSettingCategory> SettingCategories
		{
			get
			{
				if (_settingCategories == null)
				{
					// Same lazy pattern as Files: created once, then kept in step by the Tier
					// setter.
					_settingCategories = new TierFilteredVulcanCollection<BundleSettingCategory>(this._bundleRoot.SettingCategories) { Tier = this.Tier };
				}

				return _settingCategories;
			}
		}
		#endregion  // //// SettingCategories ////
		#region //// MetadataModelName ////
		public string MetadataModelName
		{
			get { return this._bundleRoot.MetadataModelName; }
		}
		#endregion  // //// MetadataModelName ////
		#region //// MetadataInstanceName ////
		public string MetadataInstanceName
		{
			get { return this._bundleRoot.MetadataInstanceName; }
		}
		#endregion  // //// MetadataInstanceName ////
		#region //// MainLogo ////
		public string MainLogo
		{
			get
			{
				return this._bundleRoot.MainLogo;
			}
		}
		#endregion  // //// MainLogo ////
		#region //// Version ////

		public int VersionMajor
		{
			get
			{
				return this._bundleRoot.VersionMajor;
			}
		}

		public int VersionMinor
		{
			get
			{
				return this._bundleRoot.VersionMinor;
			}
		}

		public int VersionBuild
		{
			get
			{
				return this._bundleRoot.VersionBuild;
			}
		}

		public int VersionRevision
		{
			get { return this._bundleRoot.VersionRevision; }
		}
		#endregion // //// Version ////
		#region //// ObjectTag ////

		/// <summary>
		/// Delegates to the wrapped root, so it is not affected by Tier.
		/// </summary>
		public Dictionary<string, object> ObjectTag
		{
			get { return this._bundleRoot.ObjectTag; }
		}
		#endregion  // //// ObjectTag ////

		#region //// Methods ////
		/// <summary>
		/// If this is a root item, return the collection of frameworkItems defined at this AST element regardless of their class.
		/// </summary>
		/// <returns></returns>
		public TierFilteredVulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			// Builds a fresh view on each call that this object does not keep. A later Tier change
			// therefore never reaches a view already returned, and callers must call again to see
			// the new tier.
			return new TierFilteredVulcanCollection<IFrameworkItem>(this._bundleRoot.DefinedAstNodes()) { Tier = this.Tier };
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetSchemaLocalName()
		{
			return this._bundleRoot.GetSchemaLocalName();
		}
		#region //// BindingScopeBoundaries ////
		/// <summary>
		/// Used when determining scope of object and it's members. Used for resolved binding members.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// Passed through from the wrapped root without tier filtering.
			return this._bundleRoot.BindingScopeBoundaries();
		}
		#endregion  // //// BindingScopeBoundaries ////

		#region //// IsRootCollection ////

		/// <summary>
		/// Check to see if a collection is a root collection according provided context.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns></returns>
		public bool IsRootCollection(object collection)
		{
			// Passed through from the wrapped root, so the answer ignores Tier.
			return this._bundleRoot.IsRootCollection(collection);
		}
		#endregion // IsRootCollection

		#region //// IsRootCollectionObject ////

		/// <summary>
		/// Check to see if the item is owned by a root collection.
		/// </summary>
		/// <param name="frameworkItem"></param>
		/// <returns></returns>
		public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
		{
			return this._bundleRoot.IsRootCollectionObject(frameworkItem);
		}
		#endregion // IsRootCollectionObject

		#region //// GetRootCollectionName ////

		/// <summary>
		/// Returns the root collection name for a given AST node. Optionally returns the root collection of a sub type.
		/// </summary>
		/// <param name="frameworkItem"></param>
		/// <returns></returns>
		public string GetRootCollectionName(IFrameworkItem frameworkItem)
		{
			return this._bundleRoot.GetRootCollectionName(frameworkItem);
		}

		/// <summary>
		/// Returns the root collection name for a given AST node based off of AST node Type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public string GetRootCollectionName(Type type)
		{
			return this._bundleRoot.GetRootCollectionName(type);
		}

		#endregion // GetRootCollectionName

		#region //// GetRootItemType ////

		/// <summary>
		/// Returns a root item type based off of a root collection and element name.
		/// </summary>
		/// <param name="collectionName"></param>
		/// <param name="elementName"></param>
		/// <returns></returns>
		public Type GetRootItemType(string collectionName, string elementName)
		{
			return this._bundleRoot.GetRootItemType(collectionName, elementName);
		}
		#endregion // GetRootItemType

		#region //// RootItemXsdName ////

		/// <summary>
		/// Returns the root collection Xsd name.
		/// </summary>
		public string RootItemXsdName
		{
			get
			{
				return this._bundleRoot.RootItemXsdName;
			}
		}

		#endregion // RootItemXsdName

		#region //// ResolveFriendlyTypeName ////

		/// <summary>
		/// Returns the actual type name from a valid friendly type name.
		/// </summary>
		/// <param name="friendlyTypeName"></param>
		/// <returns></returns>
		public static string ResolveFriendlyTypeName(string friendlyTypeName)
		{
			// Static and tier-independent; it only forwards to BundleRoot's static method.
			return BundleRoot.ResolveFriendlyTypeName(friendlyTypeName);
		}
		#endregion // ResolveFriendlyTypeName

		public void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			// The same name opens the element here and closes it at the end of the non-empty
			// branch.
			string name = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", name);

			// Only the outermost element gets the namespace attribute. Child entries are always
			// called with false.
			if (includeDefaultNamespace)
			{
				builder.Append(@" xmlns=""http://schemas.ixvatro.com/Settings.xsd""");
			}

			// Any non-empty filtered collection turns this into a container element; only when all
			// three are empty is it self-closing. For example, with two files and no categories,
			// the tag is closed with ">", a Files block holding two entries follows, and the
			// closing tag ends the element.
			if (Files.Count > 0 || ExtensionPointCategories.Count > 0 || SettingCategories.Count > 0)
			{
				builder.AppendLine(">");

				if (Files.Count > 0)
				{
					// Section wrapper tags stay at indentCount, while their entries are written
					// one level deeper at indentCount + 1.
					builder.AppendLine(indentCount, "<Files>");
					foreach (var fileEntry in Files)
					{
						// Each entry appends its own markup to the shared builder, so entries come
						// out in the filtered collection's enumeration order.
						fileEntry.GetBimlFragment(builder, indentCount + 1, false);
					}
					builder.AppendLine(indentCount, "</Files>");
				}

				if (ExtensionPointCategories.Count > 0)
				{
					// Written only when the filtered view has items, so an empty section leaves no
					// empty wrapper tag.
					builder.AppendLine(indentCount, "<ExtensionPointCategories>");
					foreach (var extensionPointCategory in ExtensionPointCategories)
					{
						extensionPointCategory.GetBimlFragment(builder, indentCount + 1, false);
					}
					builder.AppendLine(indentCount, "</ExtensionPointCategories>");
				}

				if (SettingCategories.Count > 0)
				{
					// Written only when the filtered view has items, like the other two sections.
					builder.AppendLine(indentCount, "<SettingCategories>");
					foreach (var settingCategory in SettingCategories)
					{
						settingCategory.GetBimlFragment(builder, indentCount + 1, false);
					}
					builder.AppendLine(indentCount, "</SettingCategories>");
				}

				builder.AppendLine(indentCount, "</{0}>", name);
			}
			else
			{
				// Finishes the open tag as a self-closing element, so no separate closing tag is
				// written.
				builder.AppendLine(" />");
			}
		}
		#endregion // //// Methods ////
	}
}
