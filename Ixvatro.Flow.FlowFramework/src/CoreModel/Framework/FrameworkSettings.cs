/*
 * Models a settings node that holds an ordered list of TransformerBimlScript children and two
 * string attributes, RootItemName and TargetItemName, whose defaults are "RootItem" and
 * "TargetItem". Parse hands the element to the base class. The ParseAttribute and ParseChild
 * overrides pick out the two attributes and the TransformerBimlScripts element, and pass anything
 * else back to the base class. The node is written back out as markup (GetBimlFragment) or as JSON
 * (GetJson); both leave out values equal to their defaults. Setters and collection handlers raise
 * change notifications and also forward them to PropertyChangeNotificationTarget when one is set.
 * Copies are made in two steps: Duplicate first asks the SymbolTable for a source-to-copy mapping,
 * then DuplicateInto fills each copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.CoreModel;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Framework
{
public class FrameworkSettings : ProjectBaseItem, IRootItem
{
/// <summary>
/// Backing list for TransformerBimlScripts. It is assigned only in InitializeAstNode, with this
/// item as parent, and has no setter, so callers change its contents but never replace it.
/// </summary>
private VulcanCollection<TransformerBimlScript> _transformerBimlScripts;
private string _rootItemName;
/// <summary>
/// Becomes true only when a permitted assignment actually changes the value. Assigning the same
/// value leaves it unchanged.
/// </summary>
private bool _isRootItemNameExplicitlySet;
/// <summary>
/// Counts every assignment that passes the read-only check, including assignments that don't change
/// the value. Calls blocked by the read-only check are not counted.
/// </summary>
private int _countSetRootItemName;
/// <summary>
/// The TargetItemName fields follow the same rules as the RootItemName fields above.
/// </summary>
private string _targetItemName;
private bool _isTargetItemNameExplicitlySet;
private int _countSetTargetItemName;

/// <summary>
/// Composite view: FrameworkSettings_CollectionPropertyChanged forwards TransformerBimlScripts
/// changes into it.
/// </summary>
[Browsable(false)]
public VulcanCollection<IFrameworkItem> Items { get; private set; }

public IBuildSettings BuildSettings { get; set; }

public FrameworkSettings(IFrameworkItem parentItem) : base(parentItem)
{
	Items = new VulcanCollection<IFrameworkItem>();	
	// InitializeAstNode writes the fields directly and skips the setters, so construction raises
	// no notifications and both explicit-set flags start false.
	InitializeAstNode();
	AddWeakEventListener(this, FrameworkSettings_CollectionPropertyChanged);
}

/// <summary>
/// Only TransformerBimlScripts changes are passed on to Items; changes to any other property name
/// are ignored.
/// </summary>
private void FrameworkSettings_CollectionPropertyChanged(object sender, VulcanCollectionPropertyChangedEventArgs e)
{
	if (e.PropertyName == "TransformerBimlScripts")
	{
		VulcanNotifyPropertyChanged.VulcanCompositeCollectionChanged(Items, e);
		return;
	}
}

[AstXNameBinding("TransformerBimlScript", PropertyRole.Definition, SchemaType.Child, true)]
public VulcanCollection<TransformerBimlScript> TransformerBimlScripts
{
	get
	{
		return _transformerBimlScripts;
	}
}
	
[AstXNameBinding("RootItemName", PropertyRole.Definition, SchemaType.Attribute)]
public string RootItemName
{
	get
	{
		return _rootItemName;
	}
	// When the node is read-only and the global override flag is off, the assignment is dropped
	// silently. With the change infrastructure disabled, the value and flag are stored but no
	// event fires. Otherwise events fire only on a real change: setting "RootItem" on a new
	// instance bumps the counter and does nothing else.
	set
	{
		if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
		{
			++_countSetRootItemName;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
			{
				if (_rootItemName != value)
				{
					_isRootItemNameExplicitlySet = true;
				}
				_rootItemName = value;
				return;
			}
			if (_rootItemName != value)
			{
				string oldValue = _rootItemName;
				_rootItemName = value;
				_isRootItemNameExplicitlySet = true;
				VulcanOnPropertyChanged("RootItemName", oldValue, _rootItemName);
				if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("RootItemName"));
			}
		}
	}
}
	
[AstXNameBinding("TargetItemName", PropertyRole.Definition, SchemaType.Attribute)]
public string TargetItemName
{
	get
	{
		return _targetItemName;
	}
	// Same pattern as RootItemName, using the default "TargetItem".
	set
	{
		if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
		{
			++_countSetTargetItemName;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
			{
				if (_targetItemName != value)
				{
					_isTargetItemNameExplicitlySet = true;
				}
				_targetItemName = value;
				return;
			}
			if (_targetItemName != value)
			{
				string oldValue = _targetItemName;
				_targetItemName = value;
				_isTargetItemNameExplicitlySet = true;
				VulcanOnPropertyChanged("TargetItemName", oldValue, _targetItemName);
				if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TargetItemName"));
			}
		}
	}
}
	
[EditorBrowsable(EditorBrowsableState.Advanced)]
public override object GetPropertyValue(string propertyName)
{
	// Looks up property values by name. Names not matched here fall through to the base class.
	if (propertyName == "TransformerBimlScripts") return TransformerBimlScripts;
	if (propertyName == "RootItemName") return RootItemName;
	if (propertyName == "TargetItemName") return TargetItemName;
	return base.GetPropertyValue(propertyName);
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
{
	// For the script collection, the local handler runs first, tagging new items and notifying.
	// The base notification then runs for every property name.
	if (propertyName == "TransformerBimlScripts")
	{
		_transformerBimlScripts_CollectionChanged(sender, e);
	}
	base.NotifyCollectionPropertyChanged(sender, propertyName, e);
}

#region Event Handlers

private void _transformerBimlScripts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
{
	// Only Add and Replace carry new items to tag. Each one records which collection holds it, so
	// its XmlMapping can later name that property.
	if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) || (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace))
	{
		foreach (IFrameworkItem item in e.NewItems)		{
			item.XmlMapping.PropertyName = "TransformerBimlScripts";
		}
	}
	VulcanOnCollectionPropertyChanged("TransformerBimlScripts", e);
	// Forwarding happens only when a notification target has been attached.
	if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "TransformerBimlScripts", e);
}

#endregion

#region Copy, Merge and Programmatic XML Action Code Generation

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
{
	// Copying and merging are always rejected. Copies are made through Duplicate and DuplicateInto
	// instead.
	throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
{
	throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
}
		
#endregion

#region Programmatic XML Action Code Generation

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void EmitXmlForAction(AstEnginePropertyAction action)
{
	// Both incremental emission overrides always throw; full output goes through GetBimlFragment
	// or GetJson.
	throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void EmitXmlForProperty(string propertyName, int index)
{
	throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
}		
#endregion

#region Object Model 
		
private void InitializeAstNode()
{
	// The SymbolTable is owned by this node and is needed later by Duplicate to build the
	// source-to-copy mapping.
	SymbolTable = new SymbolTable(this);
	
	_transformerBimlScripts = new VulcanCollection<TransformerBimlScript>{ParentItem = this, PropertyName="TransformerBimlScripts"};

	// These literals must stay equal to RootItemNameDefaultValue and TargetItemNameDefaultValue,
	// and to the literals that GetJson and GetBimlAttributeFragment compare against.
	_rootItemName = "RootItem";

	_targetItemName = "TargetItem";
}

public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
{
	// Result order is the base nodes first, then the scripts in collection order.
	VulcanCollection<IFrameworkItem> nodeCollection = new VulcanCollection<IFrameworkItem>();
	nodeCollection.AddRange(base.DefinedAstNodes());

	if (_transformerBimlScripts != null)
	{
		foreach (TransformerBimlScript item in _transformerBimlScripts)
		{
			nodeCollection.Add(item);
		}
	}
	return nodeCollection;
}

public override string GetSchemaLocalName()
{
	// With no parent or no mapped property name, the node is being used as a top-level element and
	// gets its fixed element name. Otherwise the base class decides the name.
	if (ParentItem == null || XmlMapping.PropertyName == null)
	{
		return "FrameworkSettings";
	}
	return base.GetSchemaLocalName();
}

#region Binding
public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
{
	// The node's own ScopeBoundary is its only binding scope.
	return new List<IScopeBoundary>() { ScopeBoundary };
}		
#endregion

#region Duplication and Equality
public override IFrameworkItem Duplicate()
{
	// Every Duplicate overload ends in the four-argument version. A missing parent defaults to the
	// current ParentItem, and a missing mapping defaults to a new empty dictionary.
	return Duplicate(ParentItem);
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
{
	return Duplicate(ParentItem, duplicateMapping);
}

public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
{
	return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
{
	// This must run first: it fills duplicateMapping with a copy for this node and for the
	// definitions below it. The indexer lookups here and in DuplicateInto throw
	// KeyNotFoundException for any item left out of the mapping.
	SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
	DuplicateInto(duplicateMapping[this], duplicateMapping);
	return duplicateMapping[this];
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
{
	base.DuplicateInto(targetItem, duplicateMapping);

	// A null target, or one that is not a FrameworkSettings, throws ArgumentException.
	if (targetItem == null || !typeof(FrameworkSettings).IsAssignableFrom(targetItem.GetType()))
	{
		throw new ArgumentException("Provided target node is not of the correct type.");
	}

	FrameworkSettings duplicateTarget = (FrameworkSettings)targetItem;
	
	// Each child's copy is taken from the mapping and appended to the target in source order, then
	// filled recursively. So when a child's DuplicateInto runs, its copy is already in the
	// target's collection.
	foreach (TransformerBimlScript item in TransformerBimlScripts)
	{
		IFrameworkItem duplicateItem = duplicateMapping[item];
		duplicateTarget.TransformerBimlScripts.Add((TransformerBimlScript)duplicateItem);
		item.DuplicateInto(duplicateItem, duplicateMapping);
	}
	
	// These go through the setters, so the copy's read-only check applies, and notifications fire
	// when the values differ from the copy's defaults.
	duplicateTarget.RootItemName = RootItemName;

	duplicateTarget.TargetItemName = TargetItemName;
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
{
	// Builds an empty instance with the same parent and XML mapping names. The constructor gives
	// it default values and an empty collection, and DuplicateInto fills it later.
	return new FrameworkSettings(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
}
#endregion

#region JSON
[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
{
	// includeLeadingComma is passed by ref through every member writer: each member that is
	// written sets it, so the next member starts with a comma.
	base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
	// The array is written when it has items, or when empty collections are requested.
	if (includeEmptyCollections || TransformerBimlScripts.Count > 0)
	{
		builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "transformerBimlScripts" : "TransformerBimlScripts");
		builder.AppendLine();
		includeLeadingComma = true;
		JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, TransformerBimlScripts);
		builder.AppendLine("]");
	}
	// The value is left out when it equals the default, unless defaults are requested. A null
	// value is written as the JSON literal null. Example: with camelCaseNames, the value "Main",
	// and a member already written before it, the output is ,"rootItemName": "Main".
	if (RootItemName != "RootItem" || includeDefaultValues)
	{
		builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "rootItemName" : "RootItemName", RootItemName == null ? "null" : "\"" + RootItemName.ToString().JsonEscape() + "\"");
		includeLeadingComma = true;
	}
	if (TargetItemName != "TargetItem" || includeDefaultValues)
	{
		builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "targetItemName" : "TargetItemName", TargetItemName == null ? "null" : "\"" + TargetItemName.ToString().JsonEscape() + "\"");
		includeLeadingComma = true;
	}

}
		#endregion
	
#region Markup Loading
[EditorBrowsable(EditorBrowsableState.Advanced)]
public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
{
	// Resolves a slash-separated path that starts at "Biml" to this type, a child type or a
	// PropertyInfo. "Biml" alone returns this type; any other first segment returns null.
	if (input.StartsWith("Biml/", StringComparison.Ordinal))
	{
		// 5 is the length of the "Biml/" prefix. Once it is stripped, the rest of the method works
		// on the remaining path, and that remaining path is also what reaches the base class at
		// the end.
		input = input.Substring(5);
	}
	else if (input == "Biml")
	{
		return typeof(FrameworkSettings);
	}
	else
	{
		return null;
	}

	int index = input.IndexOf("/", StringComparison.Ordinal);
	if (index < 0)
	{
		if (input == "TransformerBimlScripts")
		{
			return typeof(FrameworkSettings).GetProperty("TransformerBimlScripts");
		}
		if (input == "RootItemName")
		{
			return typeof(FrameworkSettings).GetProperty("RootItemName");
		}
		if (input == "TargetItemName")
		{
			return typeof(FrameworkSettings).GetProperty("TargetItemName");
		}
	}
	else
	{
		string split = input.Substring(0, index);
		string endSplit = input.Substring(index + 1);
		// Example: "Biml/TransformerBimlScripts/TransformerBimlScript" returns the
		// TransformerBimlScript type. "Biml/TransformerBimlScripts/TransformerBimlScript/X" hands
		// "X" to TransformerBimlScript's resolver.
		if (split == "TransformerBimlScripts")
		{
			index = endSplit.IndexOf("/", StringComparison.Ordinal);
			if (index < 0)
			{
				if (endSplit == "TransformerBimlScript")
				{
					return typeof(TransformerBimlScript);
				}
			}
			else
			{
				split = endSplit.Substring(0, index);
				endSplit = endSplit.Substring(index + 1);
				if (split == "TransformerBimlScript")
				{
					return TransformerBimlScript.GetReflectionInfoFromXmlParsePath(endSplit);
				}
			}
		}
	}
	return ProjectBaseItem.GetReflectionInfoFromXmlParsePath(input);
}
#endregion
		
#region Binding 
[EditorBrowsable(EditorBrowsableState.Advanced)]
public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
{
	// Returns an empty list, so no parent property is declared as able to hold this node.
	return new List<PropertyInfo>();
}
		

#region Structure Equals
public override bool StructureEquals(object value)
{
	// Null or any other type compares as not equal.
	FrameworkSettings valueAlt = value as FrameworkSettings;
	if (valueAlt != null)
	{
		return StructureEquals(valueAlt);
	}
	return false;
}

/// <summary>
/// Comparison is order-sensitive. Children at the same position that are the same reference are
/// skipped; otherwise a null on this side, or a structural mismatch, fails. The same scripts in a
/// different order compare unequal.
/// </summary>
private bool StructureEquals(FrameworkSettings value)
{
	if (!base.StructureEquals(value))
	{
		return false;
	}
	if (TransformerBimlScripts.Count != value.TransformerBimlScripts.Count)
	{
		return false;
	}
	
	for(int i = 0; i < TransformerBimlScripts.Count; i++)
	{
		if (TransformerBimlScripts[i] != value.TransformerBimlScripts[i])
		{
			if (TransformerBimlScripts[i] == null || !TransformerBimlScripts[i].StructureEquals(value.TransformerBimlScripts[i]))
			{
				return false;
			}
		}
	}
	// The two names are compared with ordinal string equality.
	if (RootItemName != value.RootItemName)
	{
		return false;
	}
	if (TargetItemName != value.TargetItemName)
	{
		return false;
	}
	return true;
}
#endregion
#endregion

public static string FriendlyTypeNameStatic
{
	get
	{
		return "FrameworkSettings";
	}
}

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Advanced)]
public override string FriendlyTypeName
{
	get
	{
		return FriendlyTypeNameStatic;
	}
}
#region Lineage
public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string,IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
{
	List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem,string,IReferenceableItem>> nodeCollection = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem,string,IReferenceableItem>>();
	// Base references come first, then each script's references in collection order. Duplicates
	// are not removed.
	nodeCollection.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
	
	foreach (TransformerBimlScript item in TransformerBimlScripts)
	{
		nodeCollection.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
	}
	return nodeCollection;
}
#endregion
		
[EditorBrowsable(EditorBrowsableState.Advanced)]
public Type TierFilteredRootItemType
{
 	// Always null for this node.
 	get { return null; }
}
#endregion

#region IRootItem Implementations
[EditorBrowsable(EditorBrowsableState.Advanced)]
public void AddRootNode(IFrameworkItem frameworkItem)
{
	// Items that are not TransformerBimlScript instances are ignored silently.
	if (frameworkItem is TransformerBimlScript item) TransformerBimlScripts.Add(item);
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public bool RemoveRootNode(IFrameworkItem frameworkItem)
{
	// Returns false without touching the collection for any item that is not a
	// TransformerBimlScript.
	if (frameworkItem is TransformerBimlScript item) return TransformerBimlScripts.Remove(item); return false;
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public bool IsRootCollection(object collection)
{
	// Reference comparison: only the live collection instance matches, never an equal copy.
	return collection == TransformerBimlScripts;
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public static bool IsRootCollectionObjectType(Type type)
{
	// IsAssignableFrom accepts subclasses. GetRootCollectionName(Type) needs an exact type match,
	// so a subclass type passes here but gets null there.
	if (typeof(TransformerBimlScript).IsAssignableFrom(type))
	{
		return true;
	}
	return false;
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
{
	return (GetRootCollectionName(frameworkItem) != null);
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public string GetRootCollectionName(IFrameworkItem frameworkItem)
{
	// The is check also accepts subclass instances, unlike the Type overload below.
	if (frameworkItem is TransformerBimlScript){return "TransformerBimlScripts";}
	return null;
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public string GetRootCollectionName(Type type)
{
	if (type == typeof(TransformerBimlScript))
	{
		return "TransformerBimlScripts";
	}
	return null;
}

public Type GetRootItemType(string collectionName, string elementName)
{
	// Both the collection name and the element name must match exactly; otherwise the result is
	// null.
	if (collectionName == "TransformerBimlScripts" && elementName == "TransformerBimlScript")
	{
		return typeof(TransformerBimlScript);
	}
	return null;
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public string RootItemXsdName
{
	get
	{
		return "FrameworkSettings";
	}
}


/// <summary>
/// Maps short type names to full names. GetFriendlyTypeNames returns this same shared instance, so
/// changes made by callers affect every later resolution.
/// </summary>
private static Dictionary<string,string> _friendlyTypeNameMapping = new Dictionary<string, string>() 
{{ "ProjectBaseItem", "Ixvatro.Flow.FlowFramework.CoreModel.ProjectBaseItem" },{ "TransformerBimlScript", "Ixvatro.Flow.FlowFramework.CoreModel.Framework.TransformerBimlScript" },{ "FrameworkSettings", "Ixvatro.Flow.FlowFramework.CoreModel.Framework.FrameworkSettings" },{ "NamedCoreFrameworkItem", "Ixvatro.Flow.FlowFramework.CoreModel.NamedCoreFrameworkItem" },{ "PhaseWorkflow", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.PhaseWorkflow" },{ "Phase", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.Phase" },{ "PhaseParameter", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.PhaseParameter" },{ "IRFlowVector", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.IRFlowVector" },{ "PhaseWorkflowConfiguration", "Ixvatro.Flow.FlowFramework.CoreModel.Workflow.PhaseWorkflowConfiguration" }};

[EditorBrowsable(EditorBrowsableState.Advanced)]
public static string ResolveFriendlyTypeName(string friendlyTypeName)
{
	string fullTypeName;
	// Names not in the map come back unchanged: "Phase" resolves to its full workflow name, while
	// "Foo" stays "Foo". A null name throws, as Dictionary keys cannot be null.
	if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out fullTypeName))
    {
		return fullTypeName;
    }
    return friendlyTypeName;
}

public static Dictionary<string, string> GetFriendlyTypeNames()
{
	return _friendlyTypeNameMapping;
}

#endregion

#region Scope and bindings
/// <summary>
/// Set once in InitializeAstNode. Duplicate depends on it.
/// </summary>
public SymbolTable SymbolTable { get; private set; }
#endregion

#region Parsing
[EditorBrowsable(EditorBrowsableState.Advanced)]
public void Parse(ParserContext context)
{
	// Parsing is a no-op unless the context targets this very instance.
	if (context.FrameworkItem != this)
	{
		return;
	}
	Parse(context.XElement, context);
}

protected override void ParseAttribute(XAttribute attribute, ParserContext context)
{
	if (attribute.Name == "RootItemName")
	{
		// Assignment goes through the setter, so the read-only check and notifications apply. The
		// annotations link the markup attribute back to this node and the property name.
		RootItemName = attribute.Value;
		attribute.AddAnnotation(this);
		attribute.AddAnnotation("RootItemName");
	}
	else if (attribute.Name == "TargetItemName")
	{
		TargetItemName = attribute.Value;
		attribute.AddAnnotation(this);
		attribute.AddAnnotation("TargetItemName");
	}
	else
	{
		base.ParseAttribute(attribute, context);
	}
}
protected override void ParseChild(XElement child, ParserContext context)
{
	// Only the wrapper element in the language's default namespace is handled here, and the return
	// keeps the base class from handling it too.
	if (child.Name == XName.Get("TransformerBimlScripts", context.LanguageSettings.DefaultXmlNamespace))
	{
		int index = 0;
		foreach (XElement element in child.Elements())
		{
			// Other child elements are skipped and don't use up an index. For example, an unknown
			// element followed by two scripts gives the scripts indexes 0 and 1.
			if (element.Name == XName.Get("TransformerBimlScript", context.LanguageSettings.DefaultXmlNamespace))
			{
				TransformerBimlScript item = new TransformerBimlScript(this);
				item.BimlFile = context.BimlFile;
				item.XmlMapping.Index = index++;
				item.XmlMapping.PropertyName = "TransformerBimlScripts";
				item.XmlMapping.FlowFile = context.BimlFile;
				item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
				ParserContext itemContext = context.CreateSubContext(element, item);
				// Each item is parsed completely through its own sub-context before it is added,
				// so collection handlers receive a populated item.
				item.ParseInto(itemContext);
				TransformerBimlScripts.Add(item);
			}
		}
		return;
	}
	base.ParseChild(child, context);
}
#endregion
	
#region Default Values
	
public static string RootItemNameDefaultValue
{
	get { return "RootItem"; }
}

public static string TargetItemNameDefaultValue
{
	get { return "TargetItem"; }
}

/// <summary>
/// Retrieves the default value for a specified property.
/// </summary>
/// <param name="propertyName">The property name.</param>
public static object GetDefaultValue(string propertyName)
{
	// Names not handled here fall through to ProjectBaseItem's defaults.
	if(propertyName == "RootItemName") return RootItemNameDefaultValue;
	if(propertyName == "TargetItemName") return TargetItemNameDefaultValue;
	return ProjectBaseItem.GetDefaultValue(propertyName);
}

/// <summary>
/// Retrieves the default value for a specified property, using a generic method.
/// </summary>
/// <typeparam name="T">The property type.</typeparam>
/// <param name="propertyName">The property name.</param>
public static new T GetDefaultValue<T>(string propertyName)
{
	// T must match the stored value's type; a mismatch throws InvalidCastException.
	return (T)GetDefaultValue(propertyName);
}
#endregion

#region Biml Generation		
	
[EditorBrowsable(EditorBrowsableState.Advanced)]
public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
{
	string schemaLocalName = GetSchemaLocalName();
	builder.Append(indentCount, "<{0}", schemaLocalName);
	GetBimlAttributeFragment(builder);

	// Only include default XML namespace when requested (first node)
	if (includeDefaultNamespace)
	{
		builder.Append(" xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"");
	}
	if (!HasAnyBimlChildNodes())
	{
		builder.AppendLine(" />");
		return;
	}
	builder.AppendLine(">");
	GetBimlChildFragment(builder, indentCount + 1);
	builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
}

protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
{
	base.GetBimlAttributeFragment(builder);
	
	// Attributes equal to their defaults are left out. A null value is written as an empty
	// attribute value.
	if (RootItemName != "RootItem")
	{
		builder.Append(" RootItemName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(RootItemName == null ? string.Empty : RootItemName.ToString()));
	}
	
	if (TargetItemName != "TargetItem")
	{
		builder.Append(" TargetItemName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(TargetItemName == null ? string.Empty : TargetItemName.ToString()));
	}
}

protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
{
	// The wrapper element is written only when there are scripts. The result is true if either the
	// base class or this class wrote anything.
	bool hasChildValues = base.GetBimlChildFragment(builder, indentCount);
	if (TransformerBimlScripts.Count > 0)
	{
		hasChildValues = true;
		builder.AppendLine(indentCount, "<TransformerBimlScripts>");
		foreach (TransformerBimlScript item in TransformerBimlScripts)
		{
			item.GetBimlFragment(builder, indentCount + 1, false);
		}
		builder.AppendLine(indentCount, "</TransformerBimlScripts>");
	}
	
	return hasChildValues;
}

protected override bool HasAnyBimlChildNodes()
{
	// This must agree with GetBimlChildFragment. Otherwise GetBimlFragment could self-close a tag
	// that has children, or write an empty open and close pair.
	return ((TransformerBimlScripts.Count > 0) || base.HasAnyBimlChildNodes());
}
#endregion	

void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
{
	// The explicit interface member simply forwards to the base implementation.
	base.ForceNotifyPropertyChanged(propertyName);
}
	}
}
