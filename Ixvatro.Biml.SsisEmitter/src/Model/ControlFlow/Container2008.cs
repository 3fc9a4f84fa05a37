using IContainer = Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow.IContainer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Languages.Biml;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.Common;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.ComponentModel;
using System.ComponentModel;
using Ixvatro.Languages.Biml.Library.Properties;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Utility.Files;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	/// <summary>
	/// Container node holding ordered child executables, the precedence constraints between them,
	/// loop variable mappings and at most one loop enumerator. Child order in each collection
	/// matters for comparison and for output.
	/// </summary>
	public class Container2008 : Executable2008, IContainer
	{
		private VulcanCollection<Executable> _executables;
		private VulcanCollection<PrecedenceConstraint> _precedenceConstraints;
		private VulcanCollection<ForEachVariableMapping> _forEachVariableMappings;
		private Executable _forEachEnumerator;

		public Container2008(IFrameworkItem parentItem)
			: base(parentItem)
		{
			InitializeAstNode();
		}

		public string GetExecutableId(string name)
		{
			return ControlFlow.Container.GetExecutableId((IContainer)this, name);
		}

		public string GetExecutableRefId(string name)
		{
			return ControlFlow.Container.GetExecutableRefId((IContainer)this, name);
		}

		#region  Children nodes  

		// Public access to _executables child collection as a field is synchonized with "Executables" property
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Executable", PropertyRole.ChildProperty, SchemaType.Xsi, true)]
		public VulcanCollection<Executable> Executables
		{
			get { return _executables; }
		}
		// Public access to _precedenceConstraints child collection as a field is synchonized with "PrecedenceConstraints" property
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint", PropertyRole.ChildProperty, SchemaType.Xsi, true)]
		public VulcanCollection<PrecedenceConstraint> PrecedenceConstraints
		{
			get { return _precedenceConstraints; }
		}
		// Public access to _forEachVariableMappings child collection as a field is synchonized with "ForEachVariableMappings" property
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping", PropertyRole.ChildProperty, SchemaType.Xsi, true)]
		public VulcanCollection<ForEachVariableMapping> ForEachVariableMappings
		{
			get { return _forEachVariableMappings; }
		}
		// Public access to _forEachEnumerator child as a field is synchonized with "ForEachEnumerator" property
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ForEachEnumerator", PropertyRole.ChildProperty, SchemaType.Xsd, false)]
		public Executable ForEachEnumerator
		{
			get { return _forEachEnumerator; }
			set
			{
				// Writes to a read-only node are dropped silently unless the global override is
				// on.
				if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems &&
					this.IsAstNodeReadOnly)
					return;
				// With the change infrastructure disabled, the field is set bare: the new
				// enumerator gets no property-name sync and no notifications are raised.
				if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
				{
					_forEachEnumerator = value;
					return;
				}
				// This is a reference comparison, so assigning the same instance raises nothing.
				if (_forEachEnumerator != value)
				{
					var oldValue = _forEachEnumerator;
					_forEachEnumerator = value;
					// A null enumerator has no mapping to stamp, but the change is still reported.
					if (_forEachEnumerator != null)
					{
						((IXObjectMappingProvider)_forEachEnumerator).XmlMapping.PropertyName = "ForEachEnumerator";
					}
					VulcanOnPropertyChanged("ForEachEnumerator", oldValue, _forEachEnumerator);
					if (PropertyChangeNotificationTarget != null)
						PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ForEachEnumerator"));
				}
			}
		}
		#endregion

		//
		// Property Access Method Stubs
		//
		#region Property Access

		/// <summary>
		/// Used reflectively by the XML namespace property serialization infrastructure
		/// </summary>
		/// <param name="propertyName">Name of the property to return value for.</param>
		/// <returns>Property value.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			// Unknown names fall through to the base class.
			switch (propertyName)
			{
				case "Executables":
					return Executables;
				case "PrecedenceConstraints":
					return PrecedenceConstraints;
				case "ForEachVariableMappings":
					return ForEachVariableMappings;
				case "ForEachEnumerator":
					return ForEachEnumerator;

				default:
					return base.GetPropertyValue(propertyName);
			}
		}
		#endregion

		//
		// Notification Propogation methods
		//
		#region Notification Propagation

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
		{
			switch (propertyName)
			{
				// The enumerator is not a collection, so its changes are reported from the
				// ForEachEnumerator setter instead.
				case "Executables":

					_executables_CollectionChanged(sender, e);

					break;
				case "PrecedenceConstraints":

					_precedenceConstraints_CollectionChanged(sender, e);

					break;
				case "ForEachVariableMappings":

					_forEachVariableMappings_CollectionChanged(sender, e);

					break;
			}

			// The base always sees the change too, whatever the property.
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

		#region Collection Handlers
		private void _executables_CollectionChanged(object sender,
			NotifyCollectionChangedEventArgs e)
		{
			// Sync property name on collection addition
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
				foreach (var o in e.NewItems)
				{
					((IXObjectMappingProvider)(IFrameworkItem)o).XmlMapping.PropertyName = "Executables";
				}

			VulcanOnCollectionPropertyChanged("Executables", e);

			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Executables", e);
		}
		private void _precedenceConstraints_CollectionChanged(object sender,
			NotifyCollectionChangedEventArgs e)
		{
			// Sync property name on collection addition
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
				foreach (var o in e.NewItems)
				{
					((IXObjectMappingProvider)(IFrameworkItem)o).XmlMapping.PropertyName = "PrecedenceConstraints";
				}

			VulcanOnCollectionPropertyChanged("PrecedenceConstraints", e);

			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PrecedenceConstraints", e);
		}
		private void _forEachVariableMappings_CollectionChanged(object sender,
			NotifyCollectionChangedEventArgs e)
		{
			// Sync property name on collection addition
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
				foreach (var o in e.NewItems)
				{
					((IXObjectMappingProvider)(IFrameworkItem)o).XmlMapping.PropertyName = "ForEachVariableMappings";
				}

			VulcanOnCollectionPropertyChanged("ForEachVariableMappings", e);

			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ForEachVariableMappings", e);
		}
		#endregion
		#endregion

		//
		// Xml Id Mapping methods
		//
		#region Interactive Element Infrastructure
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			// Always throws: in-place copying is not supported for this node.
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// Always throws: merging is not supported for this node.
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
		}
		#endregion


		#region Incremental Xml Emission

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			// Always throws; the markup for this node is written whole by GetBimlFragment.
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}

		#endregion

		//
		// Constructor/Initialization methods
		//
		#region Constructors

		/// <summary>
		/// Initializes Container2008 AstNode and all its collection fields.
		/// </summary>
		private void InitializeAstNode()
		{
			// Each collection is given this node as parent and its own property name.
			_executables = new VulcanCollection<Executable>() { ParentItem = this, PropertyName = "Executables" };
			_precedenceConstraints = new VulcanCollection<PrecedenceConstraint>() { ParentItem = this, PropertyName = "PrecedenceConstraints" };
			_forEachVariableMappings = new VulcanCollection<ForEachVariableMapping>() { ParentItem = this, PropertyName = "ForEachVariableMappings" };
		}
		#endregion


		#region Frameworkitem Interface and Overriding Members

		/// <summary>
		/// Returns property-defined child FrameworkItems
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			// Order of the result: base nodes, executables, constraints, mappings, then the
			// enumerator.
			var collection = new VulcanCollection<IFrameworkItem>();
			collection.AddRange(base.DefinedAstNodes());
			// The fields are assigned only after the base constructor returns, so a call made
			// during base construction finds them null.
			if (_executables != null)
			{
				foreach (IFrameworkItem arrayItem in _executables)
				{
					collection.Add(arrayItem);
				}
			}

			if (_precedenceConstraints != null)
			{
				foreach (IFrameworkItem arrayItem in _precedenceConstraints)
				{
					collection.Add(arrayItem);
				}
			}

			if (_forEachVariableMappings != null)
			{
				foreach (IFrameworkItem arrayItem in _forEachVariableMappings)
				{
					collection.Add(arrayItem);
				}
			}

			if (_forEachEnumerator != null)
				collection.Add(_forEachEnumerator);
			return collection;
		}

		/// <summary>
		/// Returns available scope boundaries on this item.
		/// </summary>
		/// <returns>
		/// An IEnumerable of the scope boundaries available on this AST node.
		/// </returns>
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// This node exposes exactly one scope boundary, its own.
			return new List<IScopeBoundary>
						 {
							 ScopeBoundary
						 };
		}
		/// <summary>
		/// Creates duplicate of this AST node.
		/// </summary>
		/// <returns>Duplicated item.</returns>
		public override IFrameworkItem Duplicate()
		{
			// The copy keeps the same parent as the source.
			return this.Duplicate(ParentItem);
		}
		/// <summary>
		/// Creates duplicate of this AST node.
		/// </summary>
		/// <param name="duplicateMapping">A dictionary mapping source to duplicate AST nodes.</param>
		/// <returns>Duplicated item.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return this.Duplicate(ParentItem, duplicateMapping);
		}

		/// <summary>
		/// Creates duplicate of this AST node.
		/// </summary>
		/// <param name="parentItem">Parent of new duplicated item.</param>
		/// <returns>Duplicated item.</returns>
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			// A fresh mapping is created per call, so nodes from earlier duplications are never
			// reused.
			return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}

		/// <summary>
		/// Creates duplicate of this AST node.
		/// </summary>
		/// <param name="duplicateMapping">A dictionary mapping source to duplicate AST nodes.</param>
		/// <param name="parentItem">Parent of new duplicated item.</param>
		/// <returns>Duplicated item.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			//First, map the source to the duplicate, without duplicating children.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

			// The mapping pass must have registered this node. Its duplicate is the empty node
			// created there, and it is filled here.
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}
		/// <summary>
		/// Duplicates this AST node's data into another AST node.
		/// </summary>
		/// <param name="targetItem">Target AST node to duplicate into.</param>
		/// <param name="duplicateMapping">A dictionary mapping source to duplicate AST nodes.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			if (targetItem == null || !typeof(Container2008).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}

			Container2008 derivedTargetItem = (Container2008)targetItem;
			foreach (var childItem in Executables)
			{
				// Every child must already have an entry from the mapping pass in Duplicate, or
				// the indexer throws KeyNotFoundException.
				var duplicateChild = duplicateMapping[childItem];
				// Adding fires the collection handler, which stamps the child's
				// XmlMapping.PropertyName before its data is copied in.
				derivedTargetItem.Executables.Add((Executable)duplicateChild);
				childItem.DuplicateInto(duplicateChild, duplicateMapping);
			}

			foreach (var childItem in PrecedenceConstraints)
			{
				var duplicateChild = duplicateMapping[childItem];
				derivedTargetItem.PrecedenceConstraints.Add((PrecedenceConstraint)duplicateChild);
				childItem.DuplicateInto(duplicateChild, duplicateMapping);
			}

			foreach (var childItem in ForEachVariableMappings)
			{
				var duplicateChild = duplicateMapping[childItem];
				derivedTargetItem.ForEachVariableMappings.Add((ForEachVariableMapping)duplicateChild);
				childItem.DuplicateInto(duplicateChild, duplicateMapping);
			}

			if (ForEachEnumerator == null)
			{
				derivedTargetItem.ForEachEnumerator = null;
			}
			else if (duplicateMapping.ContainsKey(ForEachEnumerator))
			{
				// Only an enumerator that is registered in the mapping is replaced by its
				// duplicate and filled in. This lookup is guarded, unlike the collection children
				// above.
				derivedTargetItem.ForEachEnumerator = (Executable)duplicateMapping[ForEachEnumerator];
				ForEachEnumerator.DuplicateInto(duplicateMapping[ForEachEnumerator], duplicateMapping);
			}
			else
			{
				// An enumerator with no entry in the mapping is not copied: the source and the
				// duplicate then share the same instance.
				derivedTargetItem.ForEachEnumerator = ForEachEnumerator;
			}
		}
		/// <summary>
		/// Duplicates an empty husk of this AST node's type.
		/// </summary>
		/// <param name="parentItem">Parent of new duplicated item.</param>
		/// <returns>Duplicated item.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Only the XML property and element names are carried over; children and other data
			// are filled in by DuplicateInto.
			return new Container2008(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
		}
		/// <summary>
		/// Gets the friendly name of the AST node type derived from current instance.
		/// </summary>
		public static string FriendlyTypeNameStatic
		{
			get
			{
				return "Container2008";
			}
		}
		/// <summary>
		/// Gets reflection info for a property from Xml Schema Definition (XSD) parse path.
		/// </summary>
		/// <returns><c>System.Reflection.ICustomAttributeProvider</c> representation for the property</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			int firstIndex = input.IndexOf("/", System.StringComparison.Ordinal);
			// A single segment names one of this type's properties directly.
			if (firstIndex < 0)
			{
				switch (input)
				{
					case "Executables":
						return typeof(Container2008).GetProperty("Executables");

					case "PrecedenceConstraints":
						return typeof(Container2008).GetProperty("PrecedenceConstraints");

					case "ForEachVariableMappings":
						return typeof(Container2008).GetProperty("ForEachVariableMappings");

					case "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator":
						return typeof(Container2008).GetProperty("ForEachEnumerator");
				}
			}
			else
			{
				var currentNode = input.Substring(0, firstIndex);
				var nextNode = input.Substring(firstIndex + 1);
				switch (currentNode)
				{
					case "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator":
						return Executable.GetReflectionInfoFromXmlParsePath(nextNode);
				}
			}
			// Anything not matched here is resolved by the base type.
			return Executable2008.GetReflectionInfoFromXmlParsePath(input);
		}

		/// <summary>
		/// Gets list of potential parents in the form of a list of <c>FxType.Collection</c> or <c>FxType.Object</c> properties
		/// </summary>
		/// <returns>Potential parents</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// Always empty.
			return new List<PropertyInfo>();
		}
		/// <summary>
		/// Verifies structural equivalence with another <c>Container2008</c>.
		/// </summary>
		/// <param name="value">The other <c>FrameworkItem</c> to check equivalence with.</param>
		/// <returns>True if <paramref name="value"/> is structurally equivalent, otherwise false.</returns>
		public override bool StructureEquals(object value)
		{
			// Any object that is not a Container2008, including null, compares unequal.
			var target = value as Container2008;
			return target != null
				&& StructureEquals(target);
		}

		/// <summary>
		/// Verifies structural equivalence with another <c>Container2008</c>.
		/// </summary>
		/// <param name="value">The other <c>FrameworkItem</c> to check equivalence with.</param>
		/// <returns>True if <paramref name="value"/> is structurally equivalent, otherwise false.</returns>
		private bool StructureEquals(Container2008 value)
		{
			// Base properties are checked first, and a difference there ends the comparison.
			if (!base.StructureEquals(value))
			{
				return false;
			}

			// A count mismatch returns false before any item is compared.
			if (Executables.Count != value.Executables.Count)
			{
				return false;
			}
			// The comparison is order-sensitive: items are compared pairwise by index, so [A, B]
			// against [B, A] fails unless A matches B. Identical references skip the deep check.
			for (int i = 0; i < Executables.Count; i++)
			{
				if (Executables[i] != value.Executables[i])
				{
					if (Executables[i] == null || !Executables[i].StructureEquals(value.Executables[i]))
					{
						return false;
					}
				}
			}

			if (PrecedenceConstraints.Count != value.PrecedenceConstraints.Count)
			{
				return false;
			}
			for (int i = 0; i < PrecedenceConstraints.Count; i++)
			{
				if (PrecedenceConstraints[i] != value.PrecedenceConstraints[i])
				{
					if (PrecedenceConstraints[i] == null || !PrecedenceConstraints[i].StructureEquals(value.PrecedenceConstraints[i]))
					{
						return false;
					}
				}
			}

			if (ForEachVariableMappings.Count != value.ForEachVariableMappings.Count)
			{
				return false;
			}
			for (int i = 0; i < ForEachVariableMappings.Count; i++)
			{
				if (ForEachVariableMappings[i] != value.ForEachVariableMappings[i])
				{
					if (ForEachVariableMappings[i] == null || !ForEachVariableMappings[i].StructureEquals(value.ForEachVariableMappings[i]))
					{
						return false;
					}
				}
			}
			if (ForEachEnumerator != value.ForEachEnumerator)
			{
				if (ForEachEnumerator == null || !ForEachEnumerator.StructureEquals(value.ForEachEnumerator))
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// Gets the friendly name of the AST node type.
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
		/// Gets all directly referenced FrameworkItems from successors
		/// </summary>
		/// <returns>An enumerable of <c>FrameworkItem</c>.</returns>
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			// References are gathered in the same child order as emission, and duplicates are
			// kept.
			var result = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>(base.GetAllItemsReferencedByDefinedSuccessors());
			foreach (var item in Executables)
			{
				result.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}

			foreach (var item in PrecedenceConstraints)
			{
				result.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}

			foreach (var item in ForEachVariableMappings)
			{
				result.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}
			if (ForEachEnumerator != null)
			{
				result.AddRange(ForEachEnumerator.GetAllItemsReferencedByDefinedSuccessors());
			}

			return result;
		}

		#endregion


		#region Xml Parsing Members
		/// <summary>
		/// Parses properties of this AST node for a given xml element.
		/// </summary>
		/// <param name="child">Xml element that contains property data for the AST node.</param>
		/// <param name="context">Parsing context for the AST node.</param>
		protected override void ParseChild(System.Xml.Linq.XElement child, ParserContext context)
		{
			if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}Executable"))
			{
				IExecutable obj = ControlFlow.Executable.CreateExecutable(this, context.ContextParameter, child);
				((IFrameworkItem)obj).BimlFile = context.BimlFile;
				((IXObjectMappingProvider)obj).XmlMapping.PropertyName = "Executables";
				((IXObjectMappingProvider)obj).XmlMapping.FlowFile = (IFlowFile)context.BimlFile;
				((IFrameworkItem)obj).ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;

				// The child is fully parsed before it joins its collection, so the Add
				// notification sees a complete item.
				ParserContext subContext = context.CreateSubContext(child, (IFrameworkItem)obj);
				((IFrameworkItem)obj).ParseInto(subContext);
				Executables.Add((Executable)obj);
				return;
			}
			if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}ForEachEnumerator"))
			{
				// Only the enumerator also records its XML element name in the mapping.
				IExecutable obj = ControlFlow.Executable.CreateExecutable(this, context.ContextParameter, child);
				((IFrameworkItem)obj).BimlFile = context.BimlFile;
				((IXObjectMappingProvider)obj).XmlMapping.XmlElementName = "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator";
				((IXObjectMappingProvider)obj).XmlMapping.PropertyName = "ForEachEnumerator";
				((IXObjectMappingProvider)obj).XmlMapping.FlowFile = (IFlowFile)context.BimlFile;
				((IFrameworkItem)obj).ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;

				ParserContext subContext = context.CreateSubContext(child, (IFrameworkItem)obj);
				((IFrameworkItem)obj).ParseInto(subContext);
				// This assignment goes through the setter, so a second ForEachEnumerator element
				// replaces the first, and a read-only node ignores it.
				ForEachEnumerator = (Executable)obj;
				return;
			}
			if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping"))
			{
				IForEachVariableMapping obj = ControlFlow.ForEachVariableMapping.CreateForEachVariableMapping(this, context.ContextParameter, child);
				((IFrameworkItem)obj).BimlFile = context.BimlFile;
				((IXObjectMappingProvider)obj).XmlMapping.PropertyName = "ForEachVariableMappings";
				((IXObjectMappingProvider)obj).XmlMapping.FlowFile = (IFlowFile)context.BimlFile;
				((IFrameworkItem)obj).ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;

				ParserContext subContext = context.CreateSubContext(child, (IFrameworkItem)obj);
				((IFrameworkItem)obj).ParseInto(subContext);
				ForEachVariableMappings.Add((ForEachVariableMapping)obj);
				return;
			}
			if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint"))
			{
				IPrecedenceConstraint obj = ControlFlow.PrecedenceConstraint.CreatePrecedenceConstraint(this, context.ContextParameter, child);
				((IFrameworkItem)obj).BimlFile = context.BimlFile;
				((IXObjectMappingProvider)obj).XmlMapping.PropertyName = "PrecedenceConstraints";
				((IXObjectMappingProvider)obj).XmlMapping.FlowFile = (IFlowFile)context.BimlFile;
				((IFrameworkItem)obj).ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;

				ParserContext subContext = context.CreateSubContext(child, (IFrameworkItem)obj);
				((IFrameworkItem)obj).ParseInto(subContext);
				PrecedenceConstraints.Add((PrecedenceConstraint)obj);
				return;
			}
			// Elements not matched above are handed to the base parser.
			base.ParseChild(child, context);
		}
		#endregion
		#region Xml Emission

		/// <summary>
		/// Returns default property value.
		/// </summary>
		/// <param name="propertyName">Name of the property to return value for.</param>
		/// <returns>Default property value for the property.</returns>
		public static new object GetDefaultValue(string propertyName)
		{
			// This type adds no defaults of its own.
			return Executable2008.GetDefaultValue(propertyName);
		}

		/// <summary>
		/// Returns <see cref="GetDefaultValue(string)"/>
		/// </summary>
		/// <typeparam name="T">Type to return default value as</typeparam>
		/// <param name="propertyName">Property name</param>
		/// <returns>Typed version of <see cref="GetDefaultValue(string)"/>. Can throw casting exceptions</returns>
		public static T GetDefaultValue<T>(string propertyName)
		{
			// Throws InvalidCastException on a type mismatch, and NullReferenceException when the
			// default is null and T is a value type.
			return (T)GetDefaultValue(propertyName);
		}

		/// <summary>
		/// Writes the Biml child fragment for this object and its descendants.
		/// </summary>
		/// <param name="builder">The builder to append the output to.</param>
		/// <param name="includeDefaultNamespace">Determines if the root element namespace is emitted into the file.</param>
		/// <param name="indentCount">The current level of indention for the Biml file being emitted.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			string schemaLocalName;
			schemaLocalName = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", schemaLocalName);
			GetBimlAttributeFragment(builder);
			// Only the outermost element carries the namespace; children are always written with
			// false.
			if (includeDefaultNamespace)
			{
				builder.Append(@" xmlns=""http://schemas.vendor.example/SsisEmitter.xsd""");
			}

			// With no children, a self-closing element is emitted and nothing more.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, @"</{0}>", schemaLocalName);
		}

		/// <summary>
		/// Builds a fragment for this object and all child objects" Biml
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="indentCount"></param>
		protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
			// Base children come first, then executables, constraints, mappings and the
			// enumerator. This is the order in the output.
			base.GetBimlChildFragment(builder, indentCount);
			if (Executables.Count > 0)
			{
				foreach (var item in Executables)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}

			if (PrecedenceConstraints.Count > 0)
			{
				foreach (var item in PrecedenceConstraints)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}

			if (ForEachVariableMappings.Count > 0)
			{
				foreach (var item in ForEachVariableMappings)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}

			if (ForEachEnumerator != null)
			{
				ForEachEnumerator.GetBimlFragment(builder, indentCount, false);
			}

			// Always reports true, even when nothing was appended.
			return true;
		}

		/// <summary>
		/// Returns whether this object or its children have any Biml fragments available.
		/// </summary>
		/// <returns>True if this object or its children have any Biml fragments available.</returns>
		protected override bool HasAnyBimlChildNodes()
		{
			// This must stay in step with GetBimlChildFragment. If it returns false, the element
			// is written self-closing and any child markup is lost.
			return Executables.Count > 0
				   || PrecedenceConstraints.Count > 0 || ForEachVariableMappings.Count > 0
				   || ForEachEnumerator != null || base.HasAnyBimlChildNodes();
		}

		#endregion


		/// <summary>
		/// Forces notification of given property change.
		/// </summary>
		/// <param name="propertyName">Name of property for notification.</param>
		void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			// Explicit interface member that forwards to the base implementation.
			base.ForceNotifyPropertyChanged(propertyName);
		}
	}
}
