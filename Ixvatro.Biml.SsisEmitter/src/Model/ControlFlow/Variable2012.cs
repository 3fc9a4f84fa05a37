/*
 * Variable form for Ssis2012 and later. It owns a Properties collection of DtsProperty items and
 * writes each item either as a DTS-prefixed attribute or as a nested element. Items arrive from
 * ParseNameValueMapping, one per XML attribute, or from DuplicateInto. When the collection reports
 * an Add or Replace through NotifyCollectionPropertyChanged, each new item's
 * XmlMapping.PropertyName is set and the change is forwarded upward. Output lists properties
 * outside PropertiesToOverride as attributes, unless their value matches a registered default, and
 * lists PropertiesToOverride names as child elements. Equality, reference gathering and
 * DefinedAstNodes all walk the same collection in order; copy and merge throw.
 */
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	using System.ComponentModel;
	using Ixvatro;
	using Ixvatro.Flow.FlowFramework.Model;
	using Ixvatro.Biml.SsisEmitter.Model;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class Variable2012 : Variable
	{
		#region Member Variables

		/// <summary>
		/// Assigned only in InitializeAstNode and exposed through the read-only Properties.
		/// </summary>
		private Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Biml.SsisEmitter.Model.ControlFlow.DtsProperty> _properties;

		#endregion

		#region Constructor

		public Variable2012(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
			// The collection is created first, so it exists before PopulateDefaultValues runs with
			// the 2012 version.
			PopulateDefaultValues(Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2012);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Binds the collection to the DTS namespace, once by local name and once by the expanded
		/// DTS Property element name.
		/// </summary>
		[Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("{www.microsoft.com/SqlServer/Dts}", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Collection, Ixvatro.Flow.FlowFramework.Markup.SchemaType.LocalName, true)]
		[Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Property", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Collection, Ixvatro.Flow.FlowFramework.Markup.SchemaType.ExpandedName, true)]
		public override Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Biml.SsisEmitter.Model.ControlFlow.DtsProperty> Properties
		{
			get
			{
				return _properties;
			}
		}

		#endregion

		#region Advanced
		#region Property Get/Set

		/// <summary>
		/// Gets the value from the underlying entity that is exposed by the
		/// property named <paramref name="propertyName"/>.
		/// </summary>
		/// <param name="propertyName">Name of the property that wraps an
		/// underlying field to retrieve.</param>
		/// <returns>An object that is the value of the internal field exposed
		/// by the property.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			// Properties is served here by name. Every other name goes to the base lookup.
			if (propertyName == "Properties")
			{
				return Properties;
			}

			return base.GetPropertyValue(propertyName);
		}

		#region ICollectionPropertyChange Interface


		/// <summary>
		/// Notifies this IVulcanNotifyPropertyChanged object that a collection contained by it
		/// has been modified.
		/// </summary>
		/// <param name="sender">The IVulcanCollection object that changed.</param>
		/// <param name="propertyName">String representing the IVulcanCollection's property name.</param>
		/// <param name="e">The NotifyCollectionChangedEventArgs object representing the details
		/// of the change.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName,
		                                                     System.Collections.Specialized.
			                                                     NotifyCollectionChangedEventArgs e)
		{
			// The local handler runs before the base notification, so items are already stamped
			// with their PropertyName when the base is told of the change.
			if (propertyName == "Properties")
			{
				_properties_CollectionChanged(sender, e);
			}
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

		private void _properties_CollectionChanged(object sender,
		                                           System.Collections.Specialized.
			                                           NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Replace bring new items to stamp. Remove, Move and Reset go straight to
			// notification. Each new item must be an IFrameworkItem, or the cast throws.
			if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) ||
			    (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace))
			{
				foreach (var item in e.NewItems)
				{
					((Ixvatro.Flow.FlowFramework.Model.IFrameworkItem) item).XmlMapping.PropertyName =
						"Properties";
				}
			}
			// The change is raised on this object under Properties, then passed to the
			// notification target, when one is set, with this object as sender.
			VulcanOnCollectionPropertyChanged("Properties", e);
			if (null != PropertyChangeNotificationTarget)
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties",
				                                                                 e);
			}
		}

		#endregion // ICollectionPropertyChange Interface

		#region Copy and Merge functions
		/// <summary>
		/// Transforms this object to be an identical copy of the passed IFrameworkItem.
		/// </summary>
		/// <param name="frameworkItem">The object to be cloned</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences)
		{
			// Copying is unsupported. Use Duplicate to get a copy.
			throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
		}

		/// <summary>
		/// Merges this object with the passed IFrameworkItem, using the passed UnboundReferences object to resolve all SymbolStrings.
		/// </summary>
		/// <param name="frameworkItem">The object to be merged with this object</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// Merging is unsupported and always throws.
			throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
		}

		#endregion // Copy and Merge Functions


		#endregion // (Advanced) Property Get/Set
		#endregion // Advanced
		private void InitializeAstNode()
		{
			_properties =
				new Ixvatro.Utility.Collections.
					VulcanCollection<Ixvatro.Biml.SsisEmitter.Model.ControlFlow.DtsProperty>();
			// Ties the collection to this node under the name Properties, the same name that
			// GetPropertyValue and NotifyCollectionPropertyChanged match on.
			_properties.ParentItem = this;
			_properties.PropertyName = "Properties";
		}

		public override Ixvatro.Utility.Collections.VulcanCollection<
			Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> DefinedAstNodes()
		{
			var definedAstNodes =
				new Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
			// Base nodes come first, then each DtsProperty in collection order. The null check
			// leaves properties out while _properties has not been created.
			definedAstNodes.AddRange(base.DefinedAstNodes());

			if (null != _properties)
			{
				foreach (DtsProperty item in _properties)
				{
					definedAstNodes.Add(item);
				}
			}

			return definedAstNodes;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries()
		{
			// Binding is limited to this node's own ScopeBoundary.
			return new List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> { ScopeBoundary };
		}

		#region Advanced
		
		#region Duplicate

		public override IFrameworkItem Duplicate()
		{
			// With no arguments, the copy keeps the current parent.
			return Duplicate(ParentItem);
		}

		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// Passes the caller's dictionary through, so this copy joins a larger duplication.
			return Duplicate(ParentItem, duplicateMapping);
		}

		#endregion

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			// A fresh empty dictionary makes this copy stand alone.
			return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}
		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// Must run before the duplicateMapping[this] lookups, which throw KeyNotFoundException
			// if no entry for this node was added.
			Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// Variable's state is copied first. The type check then rejects a null target or one
			// that is not a Variable2012.
			base.DuplicateInto(targetItem, duplicateMapping);

			if (targetItem == null || !typeof(Variable2012).IsAssignableFrom(targetItem.GetType()))
			{
				throw new System.ArgumentException("Provided target node is not of the correct type.");
			}

			Variable2012 typedTargetItem = (Variable2012)targetItem;

			// For each source property, the matching duplicate is taken from duplicateMapping,
			// appended to the target's Properties in the same order, and then filled by that
			// property's own DuplicateInto. A property without a mapping entry throws
			// KeyNotFoundException.
			foreach (DtsProperty item in this.Properties)
			{
				IFrameworkItem x0 = duplicateMapping[item];
				typedTargetItem.Properties.Add((DtsProperty)x0);
				item.DuplicateInto(x0, duplicateMapping);
			}
		}

		#endregion

		#endregion

		#region Advanced


		/// <summary>
		/// Returns an unpopulated duplicate (husk) of the current object.
		/// </summary>
		/// <param name="parentItem">The parent object to assign to the newly-created husk.</param>
		/// <returns>An instance of duplicate of the object.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// The husk starts with an empty Properties collection and the 2012 defaults, and
			// copies only the XmlMapping names. DuplicateInto adds the properties.
			return new Variable2012(parentItem)
				       {
					       XmlMapping =
						       {
							       PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName
						       }
				       };
		}

		#endregion

		#endregion

		#region Advanced

		#region XmlParsePath
		
		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			if (input.IndexOf("/", StringComparison.Ordinal) >= 0)
			{
			}
			else
			{
				// A name without a slash that equals Properties resolves to this type's own
				// PropertyInfo. Any other name, and every slashed path, falls through to
				// Variable's lookup.
				if (input == "Properties")
				{
					return typeof(Variable2012).GetProperty("Properties");
				}
			}

			return Variable.GetReflectionInfoFromXmlParsePath(input);
		}


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
		{
			// Returns an empty list because no parent property is registered for this type.
			List<System.Reflection.PropertyInfo> parentPropertyInfos = new List<System.Reflection.PropertyInfo>();
			

			return parentPropertyInfos;
		}

		#endregion

		#endregion

		#endregion

		#region Query Methods


		public override bool StructureEquals(object value)
		{
			// Non-Variable2012 values, null included, compare unequal.
			Variable2012 other = value as Variable2012;
			if (other == null)
			{
				return false;
			}
			return StructureEquals(other);
		}

		private bool StructureEquals(Variable2012 value)
		{
			if (!base.StructureEquals(value))
			{
				return false;
			}

			// The lists must have the same length, and each position must hold the same reference
			// or a structurally equal item. Order matters: [A, B] against [A, B2] is equal when B2
			// matches B, but a null on this side facing a non-null item is unequal.
			if (Properties.Count != value.Properties.Count)
			{
				return false;
			}

			for (int i = 0; i < Properties.Count; i++)
			{
				if (Properties[i] != value.Properties[i])
				{
					if (Properties[i] == null || !Properties[i].StructureEquals(value.Properties[i]))
					{
						return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region Overridden properties

		public static new string FriendlyTypeNameStatic
		{
			get
			{
				// Static name used by the instance FriendlyTypeName below.
				return "Variable2012";
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public override string FriendlyTypeName
		{
			get
			{
				return FriendlyTypeNameStatic;
			}
		}
		#endregion

		#region Model properties
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> referencedItems = new List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>>();
			// Base references come first, then each property's referenced items are appended in
			// collection order.
			referencedItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
			foreach (DtsProperty item in this.Properties)
			{
				referencedItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}

			return referencedItems;
		}
		#endregion

		#region Other

		protected override void ParseNameValueMapping(System.Xml.Linq.XElement element)
		{
			// Every attribute becomes a new DtsProperty parented to this variable, named by the
			// attribute's local name and holding its text. Prefixes are dropped, so DTS:Foo and
			// Foo both become Foo. Existing entries are kept, and a repeated name is added again.
			foreach (System.Xml.Linq.XAttribute attribute in element.Attributes())
			{
				DtsProperty dtsProperty = new DtsProperty(this);
				dtsProperty.Name = attribute.Name.LocalName;
				dtsProperty.Value = attribute.Value.ToString();

				this.Properties.Add(dtsProperty);
			}
		}
		#endregion



		#region Get Default Value of Properties

		public static new object GetDefaultValue(string propertyName)
		{
			
			// Defaults are those of Variable; this type adds none here.
			return Variable.GetDefaultValue(propertyName);
		}

		public static new T GetDefaultValue<T>(string propertyName)
		{
			// Unboxes or casts the stored default. A mismatched type throws InvalidCastException.
			return (T)GetDefaultValue(propertyName);
		}

		#endregion

		#region BimlFragment Methods

		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var nodeName = GetSchemaLocalName();

			builder.Append(indentCount, "<{0}", nodeName);
			GetBimlAttributeFragment(builder);

			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

			// Self-closes when HasAnyBimlChildNodes reports none. Otherwise nested properties and
			// base children go one indent deeper.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", nodeName);
		}

		protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
		{
			base.GetBimlAttributeFragment(builder);
			// Null entries are skipped. Names in PropertiesToOverride are left to
			// GetBimlChildFragment, which writes them as elements.
			foreach (DtsProperty attribute in this.Properties)
			{
				if (attribute == null)
				{
					continue;
				}
				if (!PropertiesToOverride.Contains(attribute.Name))
				{
					string defaultValue;
					// A value whose text equals its DefaultValues entry is left out. If N defaults
					// to "0", a property N with value 0 writes nothing, while value 5 writes
					// DTS:N="5".
					if (DefaultValues != null && DefaultValues.Count > 0 && DefaultValues.TryGetValue(attribute.Name, out defaultValue) && defaultValue == attribute.Value.ToString())
					{
						continue;
					}

					// The value is escaped for use inside a double-quoted attribute.
					builder.Append(" DTS:{0}=\"{1}\"", attribute.Name, Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(attribute.Value));
				}
			}
		}

		protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
		{
			var hasChildren = base.GetBimlChildFragment(builder, indentCount);
			foreach (DtsProperty item in this.Properties)
			{
				// Only names in PropertiesToOverride become child elements here, each written at
				// the given indent after the base children.
				if (PropertiesToOverride.Contains(item.Name))
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}

			return hasChildren;
		}

		#endregion

		#endregion
	}
}
