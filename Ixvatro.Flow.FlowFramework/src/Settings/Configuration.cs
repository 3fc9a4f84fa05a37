/*
 * Models a settings root node in the AST that holds one collection of typed settings (boolean,
 * 32-bit, 64-bit and string) and keeps that collection in step with the XML it was read from.
 * ParseChild builds setting nodes from a Settings wrapper element, and GetBimlFragment and
 * Serialize write them back out as markup. Collection changes reach
 * NotifyCollectionPropertyChanged, while the EmitXml methods patch the mapped XElement tree in
 * place instead of regenerating it. Merging, copying, duplication, structural comparison, JSON
 * output and reference gathering each call the AstNode base first and then walk the same Settings
 * collection.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Ixvatro.Utility.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml.Linq;
using System.Reflection;
using System.Linq;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Common;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Flow.FlowFramework.Settings
{
	public  class Configuration : AstNode , IRootItem, ISymbolTableProvider, IFrameworkItem, INotifyPropertyChanged, IXObjectMappingProvider, Ixvatro.Flow.FlowFramework.Validation.IValidationInfo, IDataErrorInfo 
	{
		/// <summary>
		/// Backing store for Settings, created once in InitializeAstNode; the public property has
		/// no setter, so callers change the contents but never swap the collection itself.
		/// </summary>
		private VulcanCollection<SettingBase> _settings;

		public Configuration(IFrameworkItem parentItem) : base(parentItem)
		{ 
			// Must run in the constructor so the symbol table and the Settings collection exist
			// before any parse, merge or duplicate call touches them.
			InitializeAstNode();
		}

		public VulcanCollection<IFrameworkItem> Items { get; private set; }

		public IBuildSettings BuildSettings { get; set; }

		/// <summary>
		/// Writes the node at indent depth 0 with the default namespace declared on the root
		/// element, then trims the trailing line break that GetBimlFragment appends.
		/// </summary>
		public string Serialize()
		{
			CulturedStringBuilder sb = new CulturedStringBuilder();
			this.GetBimlFragment(sb, 0, true);
			return sb.ToString().TrimEnd();
		}

		 /// <summary>
		 /// Each binding maps one child element name inside the Settings wrapper to its concrete
		 /// setting subtype; the same four names recur in parsing, XML emission and path resolution
		 /// below, so a new setting type must be added in all of those places.
		 /// </summary>
		 [AstXNameBinding("BooleanSetting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(BooleanSetting))]
		 [AstXNameBinding("Int32Setting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(Int32Setting))]
		 [AstXNameBinding("Int64Setting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(Int64Setting))]
		 [AstXNameBinding("StringSetting", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(StringSetting))]
 		public VulcanCollection<SettingBase> Settings { get { return _settings; } }


		/// <summary>
		/// Lets generic engine code read Settings by name; every other property name is answered by
		/// the base class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			if (propertyName == "Settings")
				return Settings;
			return base.GetPropertyValue(propertyName);
		}
		
		/// <summary>
		/// The Settings change is handled here before the base is notified, so the new items
		/// already carry their property name when base handling runs.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName,
				NotifyCollectionChangedEventArgs e)
		{
			if (propertyName == "Settings")
				_settings_CollectionChanged(sender, e);
			
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}
		
		/// <summary>
		/// For adds and replaces, tags each new item's XML mapping with "Settings" so later
		/// emission can find its wrapper; removes, moves and clears skip that step. The change is
		/// then raised locally and forwarded to PropertyChangeNotificationTarget when one is
		/// attached.
		/// </summary>
		void _settings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add ||
					e.Action == NotifyCollectionChangedAction.Replace)
			{
				foreach (IFrameworkItem item in e.NewItems)
					item.XmlMapping.PropertyName = "Settings";
			}
			
			VulcanOnCollectionPropertyChanged("Settings", e);
			if (PropertyChangeNotificationTarget != null)
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Settings", e);
			}
		}

		/// <summary>
		/// Takes over the source's setting objects themselves rather than copies: each one is
		/// reparented to this node and appended after any settings already present.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);

			Configuration il = frameworkItem as Configuration;
			if (il != null)
			{
				foreach (SettingBase item in il.Settings)
				{
					item.ParentItem = this;
					this.Settings.Add(item);
				}
			}
		}

		/// <summary>
		/// Only a Configuration source contributes settings; for any other type just the base merge
		/// runs. Matching is limited to settings that belong to the source's file.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences,
				bool mergeBoundXObjects)
		{
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

			Configuration il = frameworkItem as Configuration;
			if (il != null)
			{
				Settings_MergeCollectionProperty(il.BimlFile, il.Settings, unboundReferences, mergeBoundXObjects);
			}
		}

		/// <summary>
		/// Aligns this node's settings from one file with the source list by position, leaving
		/// settings from other files where they are. The delta is source count minus matching
		/// target count: positive means new items are inserted, negative means surplus items are
		/// deleted. Example: source 3, target 1 from that file gives +2, so the first two source
		/// items get fresh instances inserted and the third merges into the existing one. Source 1
		/// against target 3 gives -2, so two target items are removed before the remaining one is
		/// merged.
		/// </summary>
		private void Settings_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<SettingBase> sourceList,
				UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			int numberOfItemsToRemove = sourceList.Count - Settings.Count(item => item.BimlFile == bimlFile);

			int targetIndex = 0;
			foreach (SettingBase sourceItem in sourceList)
			{
				// Skips over settings owned by other files so only same-file items are matched,
				// inserted or removed.
				while (targetIndex < Settings.Count && Settings[targetIndex].BimlFile != bimlFile)
					targetIndex++;

				// Sync the numbers of items in target and source
				if (numberOfItemsToRemove > 0)
				{
					// A fresh instance of the source item's own type, tied to the source file, is
					// inserted at the current slot and then filled by the merge below.
					Settings.Insert(targetIndex, (SettingBase)AstNode.InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking)); numberOfItemsToRemove--;
				}
				else
				{
					while (numberOfItemsToRemove < 0)
					{
						Settings.RemoveAt(targetIndex); numberOfItemsToRemove++;

						while (targetIndex < Settings.Count && Settings[targetIndex].BimlFile != bimlFile)
							targetIndex++;
					}
				}

				// By this point the counts match, so a same-file item exists at targetIndex. Same
				// type merges in place; a different type is discarded and replaced with a new
				// instance of the source type, because a setting's type cannot be changed on an
				// existing node.
				if (Settings[targetIndex].GetType() == sourceItem.GetType())
				{
					Settings[targetIndex].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
				}
				else
				{
					Settings.RemoveAt(targetIndex); Settings.Insert(targetIndex, (SettingBase)AstNode.InstantiateForMerge(sourceItem.GetType(), this, bimlFile, ForceDisableIncrementalChangeTracking)); Settings[targetIndex].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
				}

				targetIndex++;
			}

			// Remove anything remaining in target
			while (targetIndex < Settings.Count && Settings[targetIndex].BimlFile != bimlFile)
				targetIndex++;

			// Only reached with a negative delta when the source list is empty and the loop above
			// never ran; for example, an empty source against two same-file targets removes both
			// here.
			while (numberOfItemsToRemove < 0)
			{
				Settings.RemoveAt(targetIndex); numberOfItemsToRemove++;

				while (targetIndex < Settings.Count && Settings[targetIndex].BimlFile != bimlFile)
					targetIndex++;
			}
		}

		/// <summary>
		/// XML patching happens only once the node's mapping to its XElement is complete; before
		/// that, both the base and the Settings emission are skipped.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForAction(action);
			
				if (action.PropertyName == "Settings")
					Settings_EmitCollectionXml((AstEngineCollectionAction)action);
			}
		}
		
		/// <summary>
		/// Rewrites a single Settings element at the given index as a replace; other property names
		/// are handled only by the base.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForProperty(propertyName, index);

				if (propertyName == "Settings")
					Settings_EmitCollectionReplaceXml(index);
			}
		}

		/// <summary>
		/// Dispatches by action type. For removals, the documents of items that were still attached
		/// are collected before their elements are removed, so that each document's Settings
		/// wrapper under the root can be dropped once it has no child elements left.
		/// </summary>
		void Settings_EmitCollectionXml(AstEngineCollectionAction action)
		{
			if (action.ActionType == ActionType.CollectionAdd)
				Settings_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count);
			
			if (action.ActionType == ActionType.CollectionRemove)
			{
				HashSet<XDocument> xDocuments = new HashSet<XDocument>();
				
				for (int i = 0; i < action.OldItems.Count; i++)
				{
					IFrameworkItem frameworkItem = action.OldItems[i] as IFrameworkItem;
					
					if (frameworkItem != null && frameworkItem.XmlMapping != null &&
							frameworkItem.XmlMapping.XPath != null &&
							frameworkItem.XmlMapping.GetXObject().Parent != null)
						xDocuments.Add(frameworkItem.BimlFile.XDocument);
						
					// Removed item i is located at OldStartingIndex + i within the wrapper
					// element.
					Settings_EmitCollectionRemoveXml(i, action);
				}

				foreach (XDocument xDoc in xDocuments)
				{
					XElement collectionWrapper = xDoc.Root.
							Element(XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd"));
							
					if (collectionWrapper != null && !collectionWrapper.Elements().Any())
						collectionWrapper.Remove();
				}
			}
					
			if (action.ActionType == ActionType.CollectionClear)
				Settings_EmitCollectionClearXml();
					
			if (action.ActionType == ActionType.CollectionMove)
				Settings_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
					
			if (action.ActionType == ActionType.CollectionReplace)
				Settings_EmitCollectionReplaceXml(action.NewStartingIndex);
		}

		/// <summary>
		/// Serializes the added setting and places it next to the element that
		/// GetTargetCollectionXElement returns for the index, or appends it to the wrapper when no
		/// such element exists. The indent depth comes from that element, or is the wrapper's depth
		/// plus one, so the new markup lines up with its siblings.
		/// </summary>
		void Settings_EmitCollectionAddXml(int index, XElement listElement)
		{
			XElement targetElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
			
			SettingBase addedObject = Settings[index];
			
			if (addedObject is BooleanSetting) { XName.Get("BooleanSetting", "http://schemas.ixvatro.com/Settings.xsd"); } else if (addedObject is Int32Setting) { XName.Get("Int32Setting", "http://schemas.ixvatro.com/Settings.xsd"); } else if (addedObject is Int64Setting) { XName.Get("Int64Setting", "http://schemas.ixvatro.com/Settings.xsd"); } else if (addedObject is StringSetting) { XName.Get("StringSetting", "http://schemas.ixvatro.com/Settings.xsd"); }
			
			int leftIndexes = 0;
			
			if (targetElement != null) leftIndexes = XmlEmitter.GetLeftIndexCount(targetElement);
			else if (listElement != null) leftIndexes = (XmlEmitter.GetLeftIndexCount(listElement) + 1);
			
			addedObject.ParentItem = this;
			
			CulturedStringBuilder csb = new CulturedStringBuilder();
			addedObject.GetBimlFragment(csb, leftIndexes, true);
			// Whitespace is preserved so the indentation written by GetBimlFragment survives
			// inside the inserted element.
			XElement innerXml = XElement.Parse(csb.ToString(), LoadOptions.PreserveWhitespace);
			
			if (targetElement == null && listElement != null)
			{
				// Add to list
				listElement.Add(new XText(CulturedStringBuilder.GetIndent(leftIndexes, listElement.Value)));
				listElement.Add(innerXml);
				// The trailing text puts the wrapper's closing tag on a new line, one indent level
				// shallower than its children.
				listElement.Add(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(leftIndexes - 1)));
			}
			else if (targetElement != null)
			{
				// At index 0 the found element is the first child, so the new one goes before it;
				// otherwise the found element is the previous sibling and the new one goes after
				// it. AddAfterSelf puts each node directly after the target, so the indent is
				// added last and ends up in front of the new element.
				if (index == 0)
				{
					// Insert before first element
					targetElement.AddBeforeSelf(new XText(CulturedStringBuilder.GetIndent(leftIndexes)));
					targetElement.AddBeforeSelf(innerXml);
					targetElement.AddBeforeSelf(new XText(Environment.NewLine));
				}
				else
				{
					// Insert after previous element
					targetElement.AddAfterSelf(innerXml);
					targetElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(leftIndexes)));
				}
			}
			
			addedObject.XmlMapping.PropertyName = "Settings";
		}
		
		/// <summary>
		/// Fetches or creates the Settings wrapper, passing both the current total and the number
		/// of added items, then inserts each added item in index order.
		/// </summary>
		void Settings_EmitCollectionAddWithWrapperXml(int startingIndex, int count)
		{
			XElement listElement = XmlEmitter.GetListElement(XmlMapping, BimlFile, "Settings", "http://schemas.ixvatro.com/Settings.xsd", Settings.Count, count);

			for (int i = 0; i < count; i++)
				Settings_EmitCollectionAddXml(startingIndex + i, listElement);
		}

		/// <summary>
		/// Before the element is removed, the run of whitespace-only text nodes directly in front
		/// of it is stripped so that no blank line is left where it stood.
		/// </summary>
		void Settings_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;
				if (parentElement != null) 
				{
					XElement listElement = parentElement.Element(XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd"));
					if (listElement != null) 
					{
						XElement targetElement = XmlEmitter.GetTargetCollectionXElement(listElement, action.OldStartingIndex + index, true);
						if (targetElement != null) 
						{
							if (targetElement.PreviousNode is XText)
							{
								XText xText = (XText) targetElement.PreviousNode;
								
								while (xText != null && xText.ToString().Trim().Length == 0)
								{
									XText prevNode = xText.PreviousNode as XText;
									xText.Remove();
									xText = prevNode;
								}
							}
								
							targetElement.Remove();
						}
					}
				}
			}				
		}

		/// <summary>
		/// Clearing the collection removes the whole Settings wrapper rather than emptying it.
		/// </summary>
		void Settings_EmitCollectionClearXml()
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;
				if (parentElement != null) 
				{
					XElement listElement = parentElement.Element(XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd"));
					if (listElement != null) 
						listElement.Remove();
				}
			}				
		}
		
		void Settings_EmitCollectionMoveXml(int oldIndex, int newIndex)
		{
		}

		/// <summary>
		/// Keeps the replacement's existing XML: the replacement's mapped XObject is renamed to its
		/// type's element name and swapped in at the slot of the old element.
		/// </summary>
		void Settings_EmitCollectionReplaceXml(int index)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;
				if (parentElement != null) {
					XElement listElement = parentElement.Element(XName.Get("Settings", "http://schemas.ixvatro.com/Settings.xsd"));
					if (listElement != null) {
						XElement targetElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, true);
						SettingBase replacedObject = Settings[index];
						XName replacedXName = null;
						
						if (replacedObject is BooleanSetting) { replacedXName = XName.Get("BooleanSetting", "http://schemas.ixvatro.com/Settings.xsd"); } else if (replacedObject is Int32Setting) { replacedXName = XName.Get("Int32Setting", "http://schemas.ixvatro.com/Settings.xsd"); } else if (replacedObject is Int64Setting) { replacedXName = XName.Get("Int64Setting", "http://schemas.ixvatro.com/Settings.xsd"); } else if (replacedObject is StringSetting) { replacedXName = XName.Get("StringSetting", "http://schemas.ixvatro.com/Settings.xsd"); }
						
						replacedObject.ParentItem = this;
						
						XObject xObject = XmlEmitter.ChangeXObjectName(replacedObject.XmlMapping.GetXObject(), replacedXName);
						replacedObject.XmlMapping.PropertyName = "Settings";
						
						targetElement.ReplaceWith(xObject);
					}
				}
			}
		}

		/// <summary>
		/// Removes a named wrapper element, together with every text node in front of it, only when
		/// the wrapper holds no XML comments, so comments written by hand are kept.
		/// </summary>
		void RemoveCollectionXmlElement(string propertyName)
		{
			if (XmlMapping != null && BimlFile != null)
			{
				XElement parentElement = XmlMapping.GetXObject() as XElement;
				
				if (parentElement != null) 
				{
					XElement listElement = parentElement.Element(XName.Get(propertyName, "http://schemas.ixvatro.com/Settings.xsd"));
					
					if (listElement != null && !listElement.Nodes().OfType<XComment>().Any())
					{
						if (listElement.PreviousNode is XText)
						{
							XText xText = (XText) listElement.PreviousNode;
							
							while (xText != null)
							{
								XText prevNode = xText.PreviousNode as XText;
								xText.Remove();
								xText = prevNode;
							}
						}
						
						listElement.Remove();
					}
				}
			}
		}


		void InitializeAstNode()
		{
            SymbolTable = new SymbolTable(this);
			// The collection carries its owner and the "Settings" property name, which are also
			// the values the parsing and emission code use.
			_settings = new VulcanCollection<SettingBase>() { ParentItem = this, PropertyName = "Settings" };
		}
		/// <summary>
		/// Returns a new list of the base's defined nodes followed by every setting, so callers can
		/// change the result without affecting Settings.
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			VulcanCollection<IFrameworkItem> list = new VulcanCollection<IFrameworkItem>();
			list.AddRange(base.DefinedAstNodes());
			if (_settings != null)
			{
				foreach (SettingBase item in _settings) { list.Add(item); }
			}
			return list;
		}

		/// <summary>
		/// As a root, or before it is mapped to a property, the element is always named
		/// "Configuration"; otherwise the base chooses the name from the mapping.
		/// </summary>
		public override string GetSchemaLocalName()
		{
			if (this.ParentItem == null || XmlMapping.PropertyName == null)
				return "Configuration";

			return base.GetSchemaLocalName();
		}

		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary>
			{
				ScopeBoundary
			};
		}

	    /// <summary>
	    /// All the Duplicate overloads end in Duplicate(parentItem, duplicateMapping). A missing
	    /// parent defaults to the current parent, and a missing mapping starts out empty.
	    /// </summary>
	    public override IFrameworkItem Duplicate()
		{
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
		
		/// <summary>
		/// The symbol table first fills the mapping with a duplicate for this node and for each
		/// defined descendant. DuplicateInto then copies the contents across, so the mapping must
		/// already hold an entry for this node and for every setting.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, 
				IFrameworkItem> duplicateMapping)
		{
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);

			return duplicateMapping[this];
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> 
				duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			
			// The base copy runs before the type check, so a wrongly typed target has already
			// received the base state when the ArgumentException is thrown.
			if(targetItem == null || !(typeof(Configuration).IsAssignableFrom(targetItem.GetType())))
				throw new ArgumentException("Provided target node is not of the correct type.");
			
			Configuration duplicateNode = (Configuration)targetItem;
			
			foreach (SettingBase item in Settings)
			{
				// The dictionary indexer throws KeyNotFoundException if a setting has no prepared
				// duplicate. Each duplicate is added to the target before its own contents are
				// copied.
				IFrameworkItem duplicateDefinition = duplicateMapping[item];
				duplicateNode.Settings.Add((SettingBase)duplicateDefinition);
				item.DuplicateInto(duplicateDefinition, duplicateMapping);
			}
			
		}
		
		/// <summary>
		/// Produces an empty shell with the same XML property and element names but no settings;
		/// DuplicateInto fills it later.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			return new Configuration(parentItem)
			{
				XmlMapping = 
				{
					PropertyName = XmlMapping.PropertyName, 
					XmlElementName = XmlMapping.XmlElementName
				}
			};
		}
		
		/// <summary>
		/// Writes a Settings array when it is non-empty or when empty collections are requested.
		/// With camelCaseNames the key is "settings". includeLeadingComma is set to true
		/// afterwards, so the next property the caller writes starts with a comma.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, 
				ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames,
				bool includeObjectType, bool includeDefaultValues, bool includeNullValues, 
				bool includeEmptyCollections)
		{
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, 
					camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, 
					includeEmptyCollections);
			
			if (includeEmptyCollections || Settings.Count > 0)
			{
				builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? 
						"settings" : "Settings");
				builder.AppendLine();
				includeLeadingComma = true;
				
				JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, 
						includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections,
						Settings);
				
				builder.AppendLine("]");
			}
				
		}

		/// <summary>
		/// Resolves a slash-separated element path to a type or property. Examples: "Biml" gives
		/// Configuration, "Biml/Settings" gives the Settings property, "Biml/Settings/Int32Setting"
		/// gives Int32Setting, and "Biml/Settings/Int32Setting/X" hands "X" to Int32Setting. A path
		/// with no "Biml" prefix gives null; other paths fall through to AstNode with "Biml/"
		/// already removed.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]	
		public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			if (input.StartsWith("Biml/", StringComparison.Ordinal))
				input = input.Substring(5);
			else if (input == "Biml")
				return typeof(Configuration);
			else
				return null;

			int index = input.IndexOf("/", StringComparison.Ordinal);
			if (index < 0)
			{
				if (input == "Settings")
					return typeof(Configuration).GetProperty(input);
			}
			else
			{
				string child = input.Substring(0, index);
				string next = input.Substring(index + 1);
				
				if (child == "Settings")
				{
					int index2 = next.IndexOf("/", StringComparison.Ordinal);
					
					if (index2 < 0)
					{
						if (next == "BooleanSetting") { return typeof(BooleanSetting); }
						if (next == "Int32Setting") { return typeof(Int32Setting); }
						if (next == "Int64Setting") { return typeof(Int64Setting); }
						if (next == "StringSetting") { return typeof(StringSetting); }
					}
					else
					{
						child = next.Substring(0, index2);
						next = next.Substring(index2 + 1);
						
						if (child == "BooleanSetting") { return BooleanSetting.GetReflectionInfoFromXmlParsePath(next); }
						if (child == "Int32Setting") { return Int32Setting.GetReflectionInfoFromXmlParsePath(next); }
						if (child == "Int64Setting") { return Int64Setting.GetReflectionInfoFromXmlParsePath(next); }
						if (child == "StringSetting") { return StringSetting.GetReflectionInfoFromXmlParsePath(next); }
					}
				}
			}

			return AstNode.GetReflectionInfoFromXmlParsePath(input);
		}
		
		/// <summary>
		/// Returns an empty list: no property of another type is listed as able to hold this node.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			return new List<PropertyInfo>();
		}
		
		public override bool StructureEquals(object value)
		{
			Configuration obj = value as Configuration;
			return obj != null && StructureEquals(obj);
		}
		
		/// <summary>
		/// Compares settings position by position after the base check. Identical references are
		/// accepted without a deeper check, and a null entry in this list against a different entry
		/// in the other makes the nodes unequal.
		/// </summary>
		private bool StructureEquals(Configuration value)
		{
			if (!base.StructureEquals(value))
				return false;
				
			if (Settings.Count != value.Settings.Count)
				return false;
			
			for (int i = 0; i < Settings.Count; i++)
			{
				if (!object.ReferenceEquals(Settings[i], value.Settings[i]))
				{
					if (Settings[i] == null || !((AstNode)Settings[i]).StructureEquals(value.Settings[i]))
						return false;
				}
			}
			
			return true;
		}

        public static string FriendlyTypeNameStatic { get { return "Configuration"; } }
 		[Browsable(false)] 		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }

        /// <summary>
        /// Gathers references from the base and then from each setting in collection order.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> list = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            list.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
			
			foreach (SettingBase item in Settings)
				list.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());

            return list;
        }

		/// <summary>
		/// Names the type used when this root is filtered by tier.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public Type TierFilteredRootItemType
		{
			get { return typeof(TierFilteredConfiguration); }
		}
		
		/// <summary>
		/// Only SettingBase items are accepted; anything else is ignored without error.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public void AddRootNode(IFrameworkItem frameworkItem)
		{
			SettingBase node;
			node = frameworkItem as SettingBase;
			if (node != null) Settings.Add(node);
		}
		
		/// <summary>
		/// Returns false both for a non-setting item and for a setting that is not in the
		/// collection.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public bool RemoveRootNode(IFrameworkItem frameworkItem)
		{
			SettingBase node;
			node = frameworkItem as SettingBase;
			return node != null && Settings.Remove(node);
		}

		[EditorBrowsable( EditorBrowsableState.Advanced )]	
		public bool IsRootCollection(object collection)
		{
			return collection == Settings;
		}
			
		/// <summary>
		/// Accepts SettingBase and every subtype.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]	
		public static bool IsRootCollectionObjectType(Type type)
		{
			return typeof(SettingBase).IsAssignableFrom(type);
		}
		
		[EditorBrowsable( EditorBrowsableState.Advanced )]	
		public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
		{
			return GetRootCollectionName(frameworkItem) != null;
		}
		
		/// <summary>
		/// Any setting instance, subtypes included, maps to "Settings"; anything else, including
		/// null, gives null.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]	
		public string GetRootCollectionName(IFrameworkItem frameworkItem)
		{
			if (frameworkItem is SettingBase)
				return "Settings";
				
			return null;
		}
		
		/// <summary>
		/// Unlike the instance overload, this matches the SettingBase type exactly, so a subtype
		/// such as Int32Setting gives null.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]	
		public string GetRootCollectionName(Type type)
		{
			if (type == typeof(SettingBase))
				return "Settings";
			
			return null;
		}
		
		/// <summary>
		/// For example ("Settings", "Int64Setting") gives Int64Setting; any other collection or
		/// element name gives null.
		/// </summary>
		public Type GetRootItemType(string collectionName, string elementName)
		{
			if (collectionName == "Settings") { switch (elementName) { case "BooleanSetting": return typeof(BooleanSetting); case "Int32Setting": return typeof(Int32Setting); case "Int64Setting": return typeof(Int64Setting); case "StringSetting": return typeof(StringSetting); } }
			
			return null;
		}		

		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public string RootItemXsdName { get { return "Configuration"; } }

        /// <summary>
        /// Returns the mapped name when one exists, otherwise the input unchanged. The mapping
        /// starts out empty here.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
			string resolvedFriendlyTypeName;
			
			if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out resolvedFriendlyTypeName))
			{
				return resolvedFriendlyTypeName;
			}
			
			return friendlyTypeName;
        }
        /// <summary>
        /// Returns the shared static dictionary itself, so changes a caller makes to it alter what
        /// ResolveFriendlyTypeName returns.
        /// </summary>
        public static Dictionary<string, string> GetFriendlyTypeNames()
        {
			return _friendlyTypeNameMapping;
        }

        public SymbolTable SymbolTable { get; private set; }  
 
        /// <summary>
        /// Parses only when the context targets this exact instance; any other context is ignored
        /// silently.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context)
        {
            if (!Object.ReferenceEquals(context.FrameworkItem, this))
                return;
            
            Parse(context.XElement, context);
        }
		
        /// <summary>
        /// Reads the Settings wrapper in the context's default namespace. Each recognized child is
        /// created with this node as parent and tied to the current file, parsed through its own
        /// sub-context, and then added. The index counts only recognized children, so unknown
        /// elements are skipped and do not use up an index.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
			if (child.Name == XName.Get("Settings", context.LanguageSettings.DefaultXmlNamespace))
			{
				int index = 0;
				
				foreach (XElement collectionChild in child.Elements())
				{
					if (collectionChild.Name == XName.Get("BooleanSetting", context.LanguageSettings.DefaultXmlNamespace)) { BooleanSetting propertyInstance; propertyInstance = new BooleanSetting(this); propertyInstance.BimlFile = context.BimlFile; propertyInstance.XmlMapping.Index = index++; propertyInstance.XmlMapping.PropertyName = "Settings"; propertyInstance.XmlMapping.FlowFile = context.BimlFile; propertyInstance.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking; ParserContext newContext; newContext = context.CreateSubContext(collectionChild, propertyInstance); propertyInstance.ParseInto(newContext); Settings.Add(propertyInstance); } else if (collectionChild.Name == XName.Get("Int32Setting", context.LanguageSettings.DefaultXmlNamespace)) { Int32Setting propertyInstance; propertyInstance = new Int32Setting(this); propertyInstance.BimlFile = context.BimlFile; propertyInstance.XmlMapping.Index = index++; propertyInstance.XmlMapping.PropertyName = "Settings"; propertyInstance.XmlMapping.FlowFile = context.BimlFile; propertyInstance.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking; ParserContext newContext; newContext = context.CreateSubContext(collectionChild, propertyInstance); propertyInstance.ParseInto(newContext); Settings.Add(propertyInstance); } else if (collectionChild.Name == XName.Get("Int64Setting", context.LanguageSettings.DefaultXmlNamespace)) { Int64Setting propertyInstance; propertyInstance = new Int64Setting(this); propertyInstance.BimlFile = context.BimlFile; propertyInstance.XmlMapping.Index = index++; propertyInstance.XmlMapping.PropertyName = "Settings"; propertyInstance.XmlMapping.FlowFile = context.BimlFile; propertyInstance.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking; ParserContext newContext; newContext = context.CreateSubContext(collectionChild, propertyInstance); propertyInstance.ParseInto(newContext); Settings.Add(propertyInstance); } else if (collectionChild.Name == XName.Get("StringSetting", context.LanguageSettings.DefaultXmlNamespace)) { StringSetting propertyInstance; propertyInstance = new StringSetting(this); propertyInstance.BimlFile = context.BimlFile; propertyInstance.XmlMapping.Index = index++; propertyInstance.XmlMapping.PropertyName = "Settings"; propertyInstance.XmlMapping.FlowFile = context.BimlFile; propertyInstance.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking; ParserContext newContext; newContext = context.CreateSubContext(collectionChild, propertyInstance); propertyInstance.ParseInto(newContext); Settings.Add(propertyInstance); }
				}
			}
			else
			{
				base.ParseChild(child, context);
			}
        }		
        /// <summary>
        /// Adds no defaults of its own and defers entirely to AstNode.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            return AstNode.GetDefaultValue(propertyName);
        }
        /// <summary>
        /// If the value is null and T is a non-nullable value type, the cast throws.
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// With no child nodes, writes a self-closing element; otherwise writes an opening tag, the
        /// children one indent level deeper and a closing tag, each on its own line.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = GetSchemaLocalName();
            
            builder.Append(indentCount, "<{0}", elementName);
            GetBimlAttributeFragment(builder);

			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");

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
        /// Settings are written inside a Settings wrapper after the base children, each without
        /// repeating the namespace declaration. The result reports whether the base or the settings
        /// produced any output.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
			bool hasChildren = base.GetBimlChildFragment(builder, indentCount);

			if (Settings.Count > 0) { hasChildren = true; builder.AppendLine(indentCount, "<Settings>"); foreach (SettingBase item in Settings) { item.GetBimlFragment(builder, indentCount + 1, false); } builder.AppendLine(indentCount, "</Settings>"); }

			return hasChildren;
        }
		/// <summary>
		/// Must agree with GetBimlChildFragment, otherwise GetBimlFragment could self-close an
		/// element that has children or open one that has none.
		/// </summary>
		protected override bool HasAnyBimlChildNodes()
		{
			return Settings.Count > 0 || base.HasAnyBimlChildNodes();
		}

        private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string>();
        /// <summary>
        /// The explicit interface member forwards to the base implementation.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            base.ForceNotifyPropertyChanged(propertyName);
        }
	}
}
