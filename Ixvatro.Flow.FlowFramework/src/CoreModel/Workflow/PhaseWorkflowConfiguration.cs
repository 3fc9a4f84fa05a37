/*
 * Models a root configuration node that owns a collection of PhaseWorkflow definitions and a
 * by-name reference to one default workflow. Data enters through parsing: ParseChild builds each
 * PhaseWorkflow from the PhaseWorkflows element and adds it to the collection, while
 * ParseAttribute only queues DefaultPhaseWorkflowName as an unbound reference that BindReference
 * later resolves through the symbol table. Collection changes define or undefine the items'
 * symbols, and the DefaultPhaseWorkflow setter keeps Reference/Unreference bookkeeping in step
 * with the field. The same state is written back out as XML markup or JSON, duplicated through a
 * source-to-copy mapping, and compared structurally. InitializeAstNode must run in the constructor
 * before any of this, since it creates the symbol table and the collection.
 */
using Ixvatro.Flow.FlowFramework.CoreModel;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Tuples;
using System.Text;

#pragma warning disable 1591

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
	/// <summary>
	/// As an IRootItem, this type answers root-collection queries by mapping PhaseWorkflow items to
	/// the "PhaseWorkflows" collection.
	/// </summary>
	public class PhaseWorkflowConfiguration : ProjectBaseItem , IRootItem
	{
		[Browsable(false)]
		public VulcanCollection<IFrameworkItem> Items {get; private set;}
		public IBuildSettings BuildSettings {get; set;}
		/// <summary>
		/// Items is created first, then InitializeAstNode sets SymbolTable and _phaseWorkflows;
		/// without that call PhaseWorkflows would be null and every member that reads its Count or
		/// iterates it would throw NullReferenceException.
		/// </summary>
		public PhaseWorkflowConfiguration (IFrameworkItem parentItem ): base( parentItem )
		{
			Items = new VulcanCollection<IFrameworkItem>();
InitializeAstNode();

		}
		
		/// <summary>
		/// Maps short type names to full type names for ResolveFriendlyTypeName;
		/// GetFriendlyTypeNames hands out this same static instance, so any change a caller makes
		/// to it is seen by every later lookup.
		/// </summary>
		private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string,string>
		{{ "ProjectBaseItem", "Ixvatro.Flow.FlowFramework.CoreModel.ProjectBaseItem" }, { "TransformerBimlScript", "Ixvatro.Flow.FlowFramework.CoreModel.Framework.TransformerBimlScript" }, { "FrameworkSettings", "Ixvatro.Flow.FlowFramework.CoreModel.Framework.FrameworkSettings" }, { "NamedCoreFrameworkItem", "Ixvatro.Flow.FlowFramework.CoreModel.NamedCoreFrameworkItem" }, { "PhaseWorkflow", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.PhaseWorkflow" }, { "Phase", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.Phase" }, { "PhaseParameter", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.PhaseParameter" }, { "IRFlowVector", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.IRFlowVector" }, { "PhaseWorkflowConfiguration", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.PhaseWorkflowConfiguration" }};

		public static String FriendlyTypeNameStatic { get { return "PhaseWorkflowConfiguration"; } }
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override String FriendlyTypeName { get { return PhaseWorkflowConfiguration.FriendlyTypeNameStatic; } }
		
		
		
		private PhaseWorkflow _defaultPhaseWorkflow;
		/// <summary>
		/// This property reflects the binding for the DefaultPhaseWorkflowNameProperty on PhaseWorkflowConfiguration
		/// </summary>
		[AstXNameBinding("DefaultPhaseWorkflowName", PropertyRole.Reference, SchemaType.Attribute, false)]
		public PhaseWorkflow DefaultPhaseWorkflow
		{
			get
			{
				return _defaultPhaseWorkflow;
			}
			// When the node is read-only and the override flag is off, the assignment is dropped
			// silently with no exception.
			set
			{
				if ((!IsAstNodeReadOnly || VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems))
				{
					// Fast path with change events disabled: no property-changed notifications are
					// raised, but reference bookkeeping still runs, unreferencing the old workflow
					// before the swap and referencing the new one after it; assigning the same
					// value sets changed to false, so neither call happens.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						bool changed = _defaultPhaseWorkflow != value;
						if (changed && _defaultPhaseWorkflow != null) _defaultPhaseWorkflow.Unreference(this, "DefaultPhaseWorkflow");
						
						_defaultPhaseWorkflow = value;
						
						if (changed && _defaultPhaseWorkflow != null) _defaultPhaseWorkflow.Reference(this, "DefaultPhaseWorkflow");
						
						return;
					}
					else if (_defaultPhaseWorkflow != value)
					{
						if (_defaultPhaseWorkflow != null) _defaultPhaseWorkflow.Unreference(this, "DefaultPhaseWorkflow");
						
						// The previous value is kept so the change event can report both the old
						// and the new workflow.
						object _oldValue = _defaultPhaseWorkflow;
						_defaultPhaseWorkflow = value;
						if (_defaultPhaseWorkflow != null) _defaultPhaseWorkflow.Reference(this, "DefaultPhaseWorkflow");
						
						// Notifications fire only after the field and its reference registration
						// are updated, so handlers reading DefaultPhaseWorkflow see the new value.
						VulcanOnPropertyChanged("DefaultPhaseWorkflow", _oldValue, _defaultPhaseWorkflow);
						
						if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DefaultPhaseWorkflow"));
					}
				}
			}
		}
		
		
		/// <summary>
		/// Created once in InitializeAstNode with this node as ParentItem; the property has no
		/// setter, so contents change only through Add, Remove and the other collection operations.
		/// </summary>
		private VulcanCollection<PhaseWorkflow> _phaseWorkflows;
		/// <summary>
		/// This property reflects the binding for the PhaseWorkflowProperty on PhaseWorkflowConfiguration
		/// </summary>
		[AstXNameBinding("PhaseWorkflow", PropertyRole.Definition, SchemaType.Child, true)]
		public VulcanCollection<PhaseWorkflow> PhaseWorkflows
		{
			get
			{
				return _phaseWorkflows;
			}
		}
		
		
		
		/// <summary>
		/// Looks up this type's two properties by exact name and defers any other name to the base
		/// class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			switch (propertyName)
			{
				case "DefaultPhaseWorkflow": return DefaultPhaseWorkflow;
				case "PhaseWorkflows": return PhaseWorkflows;
			}
			return base.GetPropertyValue(propertyName);
		}
		
		/// <summary>
		/// PhaseWorkflows changes are handled here before the base class is notified; all other
		/// property names go straight to the base.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
		{
			switch (propertyName)
			{
				case "PhaseWorkflows": _phaseWorkflows_CollectionChanged(sender, e); break;
			}
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}
		
		/// <summary>
		/// Replace runs both branches, undefining the outgoing items before defining the incoming
		/// ones, so a symbol is never defined twice for one slot.
		/// </summary>
		private void _phaseWorkflows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
			    foreach (IReferenceableItem _oldItem in e.OldItems)
			        _oldItem.Undefine();
			
			// Each new item's XML mapping is pointed at "PhaseWorkflows" before DefineSymbol, so
			// it is filed under this collection.
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
			    foreach (IReferenceableItem _newItem in e.NewItems)
				{
					((IXObjectMappingProvider)_newItem).XmlMapping.PropertyName = "PhaseWorkflows";
					_newItem.DefineSymbol();
				}

			// Events are raised only after the symbols have been updated.
			VulcanOnCollectionPropertyChanged("PhaseWorkflows", e);
			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PhaseWorkflows", e);
		}
		
		
		
		/// <summary>
		/// Copying, merging and incremental XML emission are not supported here and always throw;
		/// use Duplicate to copy this node.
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
		
		private void InitializeAstNode()
		{
			this.SymbolTable = new SymbolTable(this);
			_phaseWorkflows = new VulcanCollection<PhaseWorkflow>{ ParentItem = this, PropertyName = "PhaseWorkflows" };
			
		}

		/// <summary>
		/// Returns a new collection on each call: the base class's defined nodes first, then each
		/// PhaseWorkflow in collection order.
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			VulcanCollection<IFrameworkItem> definedAstNodes = new VulcanCollection<IFrameworkItem>();
			definedAstNodes.AddRange(base.DefinedAstNodes());
			if (_phaseWorkflows != null) foreach (PhaseWorkflow frameworkItem in _phaseWorkflows) definedAstNodes.Add(frameworkItem);
			
			return definedAstNodes;
		}
		
		/// <summary>
		/// A node with no parent or no XML property name uses the fixed element name; otherwise the
		/// base class derives it from the mapping.
		/// </summary>
		public override String GetSchemaLocalName()
		{
			if (this.ParentItem == null || XmlMapping.PropertyName == null) return "PhaseWorkflowConfiguration";
			else return base.GetSchemaLocalName();
		}
		
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary> { ScopeBoundary };
		}
		
		
		public override IFrameworkItem Duplicate()
		{
			return this.Duplicate(this.ParentItem);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return this.Duplicate(this.ParentItem, duplicateMapping);
		}
		

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}
		/// <summary>
		/// Relies on SymbolTable.GetSourceToDuplicateDefinitionMappings to add an entry for this
		/// node to duplicateMapping; without one, the dictionary indexer throws
		/// KeyNotFoundException. The overloads above all end here, supplying this node's parent or
		/// a fresh mapping when omitted.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem,IFrameworkItem> duplicateMapping)
		{
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			
			return duplicateMapping[this];
		}
		
		
		/// <summary>
		/// The base class is copied first, then the target type is checked; a null target or one of
		/// another type throws ArgumentException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			
			if ((targetItem == null) || (!typeof(PhaseWorkflowConfiguration).IsAssignableFrom(targetItem.GetType())))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}
			
			PhaseWorkflowConfiguration phaseWorkflowConfiguration = (PhaseWorkflowConfiguration) targetItem;
			
			// The default reference is redirected to the copy when the referenced workflow was
			// duplicated, and otherwise keeps pointing at the original; for example, with W mapped
			// to W2 the target's default becomes W2.
			if (this.DefaultPhaseWorkflow == null)
				phaseWorkflowConfiguration.DefaultPhaseWorkflow = null;
			else if (duplicateMapping.ContainsKey(this.DefaultPhaseWorkflow))
				phaseWorkflowConfiguration.DefaultPhaseWorkflow = (PhaseWorkflow) duplicateMapping[this.DefaultPhaseWorkflow];
			else
				phaseWorkflowConfiguration.DefaultPhaseWorkflow = this.DefaultPhaseWorkflow;
			// Every child must already have an entry in duplicateMapping; each copy is added to
			// the target collection before its contents are filled, so the collection already
			// holds it when its own DuplicateInto runs.
			foreach (PhaseWorkflow sourceChildItem in this.PhaseWorkflows)
			{
				IFrameworkItem targetChildItem = duplicateMapping[sourceChildItem];
				phaseWorkflowConfiguration.PhaseWorkflows.Add((PhaseWorkflow) targetChildItem);
				sourceChildItem.DuplicateInto(targetChildItem, duplicateMapping);
			}			
		}
		
		/// <summary>
		/// Creates an empty node that carries only the XML property and element names;
		/// DuplicateInto later fills in its contents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			PhaseWorkflowConfiguration e = new PhaseWorkflowConfiguration(parentItem);
			e.XmlMapping.PropertyName = XmlMapping.PropertyName;
			e.XmlMapping.XmlElementName = XmlMapping.XmlElementName;
			return e;
		}
		
		/// <summary>
		/// includeLeadingComma records whether a property has already been written, and each
		/// property emitted here sets it to true so the next one is preceded by a comma.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			
			if (DefaultPhaseWorkflow == null)
			{
				if (includeNullValues)
				{
					builder.AppendFormat("{0}\"{1}\": null", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "defaultPhaseWorkflow" : "DefaultPhaseWorkflow");
					includeLeadingComma = true;
				}
			}
			else
			{
				// The default workflow is written as its Guid rather than its name; for example,
				// with camelCaseNames and an earlier property this appends
				// ,"defaultPhaseWorkflow": "<guid>".
				builder.AppendFormat("{0}\"{1}\": \"{2}\"", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "defaultPhaseWorkflow" : "DefaultPhaseWorkflow", DefaultPhaseWorkflow.Guid);
				includeLeadingComma = true;
			}
			// An empty collection is omitted unless includeEmptyCollections is set, while a
			// non-empty one is always written.
			if(includeEmptyCollections || PhaseWorkflows.Count > 0)
			{
				builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "phaseWorkflows" : "PhaseWorkflows");
				builder.AppendLine();
				includeLeadingComma = true;
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, PhaseWorkflows);
				builder.AppendLine("]");
			}
		}
		
        /// <summary>
        /// Resolves an XML parse path to the matching type or property. For example,
        /// "Biml/PhaseWorkflows/PhaseWorkflow/Name" loses its prefix, matches PhaseWorkflows and
        /// then PhaseWorkflow, and passes "Name" to PhaseWorkflow's resolver. A path that is
        /// exactly "Biml" yields this type, and any other prefix yields null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Remove Biml/ from start
            if (input.StartsWith("Biml/", StringComparison.Ordinal))
                input = input.Substring(5);
            else if (input == "Biml")
                return typeof(PhaseWorkflowConfiguration);
            else
                return null;
            // With no slash left, the path names a property of this type directly.
            int index = input.IndexOf("/", StringComparison.Ordinal);

            if (index < 0)
            {
                switch (input)
                {
                    case "DefaultPhaseWorkflow": return typeof(PhaseWorkflowConfiguration).GetProperty("DefaultPhaseWorkflow");
                    case "PhaseWorkflows": return typeof(PhaseWorkflowConfiguration).GetProperty("PhaseWorkflows");
                }
            }
            else
            {
                var name = input.Substring(0, index);
                var remainingPath = input.Substring(index + 1);

                switch (name)
                {
                    case "PhaseWorkflows":
                        int nestedIndex = remainingPath.IndexOf("/", StringComparison.Ordinal);
                        if (nestedIndex < 0)
                        {
                            switch (remainingPath)
                            {
                                case "PhaseWorkflow": return typeof(PhaseWorkflow);
                            }
                        }
                        else
                        {
                            name = remainingPath.Substring(0, nestedIndex);
                            remainingPath = remainingPath.Substring(nestedIndex + 1);

                            switch (name)
                            {
                                case "PhaseWorkflow": return PhaseWorkflow.GetReflectionInfoFromXmlParsePath(remainingPath);
                            }
                        }
                        // Unmatched nested segments fall through to the base-class lookup, which
                        // receives the path with the prefix already removed.
                        break;
                }
            }

            return ProjectBaseItem.GetReflectionInfoFromXmlParsePath(input);
        }
		
		/// <summary>
		/// Returns an empty list, so this type reports no parent properties that can hold it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			return new List<PropertyInfo>();
		}
		
		
		public override bool StructureEquals(object value)
		{
			PhaseWorkflowConfiguration value2 = value as PhaseWorkflowConfiguration;
			return value2 != null && StructureEquals(value2);
		}
		
		/// <summary>
		/// The base state must match first; the default workflow is compared by reference, and the
		/// collections must have the same length and order, with each pair either the same instance
		/// or structurally equal.
		/// </summary>
		private bool StructureEquals(PhaseWorkflowConfiguration value)
		{
			if (!base.StructureEquals(value)) return false;
			if (DefaultPhaseWorkflow != value.DefaultPhaseWorkflow) return false;
			if (PhaseWorkflows.Count != value.PhaseWorkflows.Count) return false;
			for (int collectionIndex = 0; collectionIndex < PhaseWorkflows.Count; collectionIndex++)
			{
				if (PhaseWorkflows[collectionIndex] != value.PhaseWorkflows[collectionIndex])
				{
					if (PhaseWorkflows[collectionIndex] == null || !((ProjectBaseItem)PhaseWorkflows[collectionIndex]).StructureEquals(value.PhaseWorkflows[collectionIndex])) return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Collects (owner, property name, referenced item) triples: the base class's, this node's
		/// default reference when set, then those gathered recursively from each child workflow.
		/// </summary>
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> items = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
			items.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
			
			if (DefaultPhaseWorkflow != null) items.Add(new Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>(this, "DefaultPhaseWorkflow", this.DefaultPhaseWorkflow));
			
			foreach (PhaseWorkflow element in PhaseWorkflows)
			{
				items.AddRange(element.GetAllItemsReferencedByDefinedSuccessors());
			}

			return items;
		}
		
		#region IRootItem Members

		/// <summary>
		/// Always returns null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public Type TierFilteredRootItemType { get { return null; } }

		/// <summary>
		/// Items that are not PhaseWorkflow instances are ignored without error.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void AddRootNode(IFrameworkItem frameworkItem)
		{
			PhaseWorkflow typedItem = frameworkItem as PhaseWorkflow;
			if (typedItem != null) PhaseWorkflows.Add(typedItem);
		}

		/// <summary>
		/// Returns false both for items of another type and for workflows not found in the
		/// collection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool RemoveRootNode(IFrameworkItem frameworkItem)
		{
			PhaseWorkflow typedItem = frameworkItem as PhaseWorkflow;

			return ((typedItem != null) && PhaseWorkflows.Remove(typedItem));
		}

        /// <summary>
        /// Compares by reference, so only this node's own collection instance matches.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool IsRootCollection(object collection)
		{
			return (collection == PhaseWorkflows);
		}
		
        /// <summary>
        /// Accepts PhaseWorkflow and any subtype.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public static bool IsRootCollectionObjectType(Type type)
		{
			return (typeof(PhaseWorkflow).IsAssignableFrom(type));
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
		{
			return (this.GetRootCollectionName(frameworkItem) != null);
		}

		/// <summary>
		/// Uses an is check, so subtypes of PhaseWorkflow also map to "PhaseWorkflows".
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetRootCollectionName(IFrameworkItem frameworkItem)
		{
			if (frameworkItem is PhaseWorkflow) return "PhaseWorkflows";
			
			return null;
		}

		/// <summary>
		/// Unlike the overload above, this requires an exact type match, so a subtype of
		/// PhaseWorkflow returns null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetRootCollectionName(Type type)
		{
			if (type == typeof(PhaseWorkflow)) return "PhaseWorkflows";
			
			return null;
		}
		
		/// <summary>
		/// Both names must match exactly; any other pair returns null.
		/// </summary>
		public Type GetRootItemType(string collectionName, string elementName)
		{
			if (collectionName == "PhaseWorkflows" && elementName == "PhaseWorkflow") return typeof(PhaseWorkflow);
			
			return null;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string RootItemXsdName
		{
			get { return "PhaseWorkflowConfiguration"; }
		}

		#endregion
		
		/// <summary>
		/// Names absent from the mapping come back unchanged; for example, "Phase" resolves to its
		/// full type name while "Other" returns "Other".
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
			string modelTypeName;
            if (!_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out modelTypeName))
                return friendlyTypeName;
			
			return modelTypeName;
		}

        public static Dictionary<string, string> GetFriendlyTypeNames()
        {
            return _friendlyTypeNameMapping;
        }

        public SymbolTable SymbolTable { get; private set; }

        /// <summary>
        /// Parses only when the context targets this exact instance; otherwise the call returns
        /// without doing anything.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context)
        {
            if ((object)context.FrameworkItem != this) return;
			
            Parse(context.XElement, context);
        }

        /// <summary>
        /// DefaultPhaseWorkflowName is not resolved here; it is queued as a BindingItem in
        /// context.UnboundReferences under the property name "DefaultPhaseWorkflow", which
        /// BindReference handles.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DefaultPhaseWorkflowName")
            {
                BindingItem unboundReference = new BindingItem("DefaultPhaseWorkflow", FriendlyTypeName, context.LanguageSettings.AddToHeadOfCollectionByDefault, context.DisableXObjectRebinding, attribute, this, context.BimlFile, 0, -1);
                context.UnboundReferences.Add(unboundReference);
                return;
            }
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Only child elements named PhaseWorkflow in the default namespace are read; other
        /// children of PhaseWorkflows are skipped. counter advances only for matching elements, so
        /// Index is the item's position among PhaseWorkflow siblings.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (child.Name == XName.Get("PhaseWorkflows", context.LanguageSettings.DefaultXmlNamespace))
            {
                int counter = 0;
                foreach (XElement element in child.Elements())
                {
                    if (element.Name == XName.Get("PhaseWorkflow", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        var value = new PhaseWorkflow(this);
                        value.BimlFile = context.BimlFile;
                        value.XmlMapping.Index = counter++;
                        value.XmlMapping.PropertyName = "PhaseWorkflows";
                        value.XmlMapping.FlowFile = context.BimlFile;
                        value.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        // Each workflow is fully parsed in its own sub-context before it is added
                        // to the collection.
                        ParserContext subContext = context.CreateSubContext(element, value);
                        value.ParseInto(subContext);
                        PhaseWorkflows.Add(value);
                    }
                }
                return;
            }
			base.ParseChild(child, context);
        }
		
        /// <summary>
        /// Looks up the name in scope relative to this node and keeps only PhaseWorkflow matches; a
        /// miss or a match of another type falls through to the base class, which decides the
        /// outcome.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "DefaultPhaseWorkflow")
            {
                PhaseWorkflow referenceValue = symbolTable.ScopedSearch(value, this, typeof(PhaseWorkflow), false) as PhaseWorkflow;
                if (referenceValue != null)
                {
                    DefaultPhaseWorkflow = referenceValue;
                    return true;
                }
            }
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clearing goes through the setter, so the old workflow is unreferenced and change
            // notifications fire as usual.
            if (propertyName == "DefaultPhaseWorkflow") DefaultPhaseWorkflow = null;
			base.ForceNull(propertyName, collectionIndex);
        }

		/// <summary>
		/// This type adds no defaults of its own; the generic overload casts the base result and
		/// throws if it cannot convert to T.
		/// </summary>
		public static object GetDefaultValue(string propertyName)
		{
			return ProjectBaseItem.GetDefaultValue(propertyName);
		}

		public static T GetDefaultValue<T>(string propertyName)
		{
			return (T)GetDefaultValue(propertyName);
		}
		
		void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			base.ForceNotifyPropertyChanged(propertyName);
		}
		
		/// <summary>
		/// Writes a self-closing element when there are no child nodes, for example
		/// &lt;PhaseWorkflowConfiguration DefaultPhaseWorkflowName="X" /&gt;; otherwise it writes
		/// an opening tag, the children one indent level deeper, and a closing tag.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var name = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", name);

			GetBimlAttributeFragment(builder);

			if (includeDefaultNamespace) builder.Append(@" xmlns=""http://schemas.ixvatro.com/FlowModel.xsd""");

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
		/// The default workflow is written by its least-qualified name relative to this node,
		/// escaped for use in an attribute.
		/// </summary>
		protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
		{
			base.GetBimlAttributeFragment(builder);

			if (DefaultPhaseWorkflow != null) builder.Append(@" DefaultPhaseWorkflowName=""{0}""", DefaultPhaseWorkflow == null ? String.Empty : UnencodedXml.EscapeXmlAttribute(XmlEmitter.GetLeastQualifiedName(DefaultPhaseWorkflow, this)));			
		}

		/// <summary>
		/// Returns true when the base class or this collection wrote any child content.
		/// </summary>
		protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
			var isParentItemModified = base.GetBimlChildFragment(builder, indentCount);

			if (PhaseWorkflows.Count > 0)
			{
				isParentItemModified = true;
				builder.AppendLine(indentCount, "<PhaseWorkflows>");
				foreach (var element in PhaseWorkflows)
					element.GetBimlFragment(builder, indentCount + 1, false);
				builder.AppendLine(indentCount, "</PhaseWorkflows>");
			}

			return isParentItemModified;
		}

		/// <summary>
		/// Must agree with GetBimlChildFragment so that GetBimlFragment never writes an empty
		/// opening and closing pair.
		/// </summary>
		protected override bool HasAnyBimlChildNodes()
		{
			return PhaseWorkflows.Count > 0 || base.HasAnyBimlChildNodes();
		}
	}
}
#pragma warning restore 1591
