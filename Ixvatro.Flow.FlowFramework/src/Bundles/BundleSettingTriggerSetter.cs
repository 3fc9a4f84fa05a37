using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
	/// <summary>
	/// Defines a setting in a bundle
	/// </summary>
	public partial class BundleSettingTriggerSetter : BundleItem
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the BundleSettingTriggerSetter class.
		/// </summary>
		/// <param name="parentItem">The item to use as the parent item for the BundleSettingTriggerSetter.</param>
		public BundleSettingTriggerSetter(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// The value for the File property.
		/// </summary>
		private BundleFileEntry _file;

		/// <summary>
		/// The value for the Property property.
		/// </summary>
		private string _property;

		/// <summary>
		/// An indicator if the Property property has been set at least once.
		/// </summary>
		private bool __isNotFirstSet__property = false;

		/// <summary>
		/// A count of the number of times that the Property property has been assigned a value.
		/// </summary>
		private int _countSetProperty = 0;

		/// <summary>
		/// The value for the Value property.
		/// </summary>
		private string _value;

		/// <summary>
		/// An indicator if the Value property has been set at least once.
		/// </summary>
		private bool __isNotFirstSet__value = false;

		/// <summary>
		/// A count of the number of times that the Value property has been assigned a value.
		/// </summary>
		private int _countSetValue = 0;

		#endregion

		#region Public Properties

		/// <summary>
		/// File [Optional]
		/// Sets the file containting the setting.
		/// </summary>
		[AstXNameBinding("FileName", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Reference, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute, false)]
		public BundleFileEntry File
		{
			get
			{
				return _file;
			}
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						// With events disabled, reference tracking is still kept in step so the
						// file's referrer list stays correct. Only the change notifications are
						// skipped.
						bool valueChanged = (_file != value);
						if (valueChanged)
						{
							if (_file != null)
							{
								_file.Unreference(this, "File");
							}
						}
						_file = value;
						if (valueChanged)
						{
							if (_file != null)
							{
								_file.Reference(this, "File");
							}
						}
						return;
					}
					// The old file is unreferenced before the new one is referenced. Assigning the
					// same instance again does nothing, and File keeps no set count.
					if (_file != value)
					{
						if (_file != null)
						{
							_file.Unreference(this, "File");
						}
						BundleFileEntry oldValue = _file;
						_file = value;
						if (_file != null)
						{
							_file.Reference(this, "File");
						}
						VulcanOnPropertyChanged("File", oldValue, _file);
						if (PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("File"));
						}
					}
				}
			}
		}

		/// <summary>
		/// Property [Required]
		/// Sets the property name to be updated.
		/// </summary>
		[AstXNameBinding("Property", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string Property
		{
			get
			{
				return _property;
			}
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					// The count rises on every write the read-only guard lets through, even when
					// the value is unchanged or change events are disabled. Validate reads only
					// this count, never the current value.
					this._countSetProperty++;
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_property = value;
						return;
					}
					// The first assignment always raises a change notification, even when it sets
					// null over the initial null. Later assignments notify only when the value
					// differs.
					if (_property != value || (!__isNotFirstSet__property))
					{
						__isNotFirstSet__property = true;
						var oldValue = _property;
						_property = value;
						VulcanOnPropertyChanged("Property", oldValue, _property);
						if (PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Property"));
						}
					}
				}
			}
		}

		/// <summary>
		/// Value [Required]
		/// Sets the value of the property.
		/// </summary>
		[AstXNameBinding("Value", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					// Every write that passes the guard counts as a supply for Validate, including
					// a null or a repeated value.
					this._countSetValue++;
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						_value = value;
						return;
					}
					// The first assignment always raises a change notification, even when the
					// value is unchanged. Later ones notify only on a real change.
					if (_value != value || (!__isNotFirstSet__value))
					{
						__isNotFirstSet__value = true;
						var oldValue = _value;
						_value = value;
						VulcanOnPropertyChanged("Value", oldValue, _value);
						if (PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
						}
					}
				}
			}
		}

		#endregion

		#region Core Methods

		/// <summary>
		/// Gets the property value.
		/// </summary>
		/// <param name="propertyName">The system name of the property.</param>
		/// <returns>The object stored in the specified property.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			switch (propertyName)
			{
				case "File":
				return File;
				case "Property":
				return Property;
				case "Value":
				return Value;
				default:
				return base.GetPropertyValue(propertyName);
			}
		}

		/// <summary>
		/// Copies properties from an instance of the BundleSettingTriggerSetter item 'self'.
		/// </summary>
		/// <param name="frameworkItem">The BundleSettingTriggerSetter instance to copy from.</param>
		/// <param name="unboundReferences">An unbound reference lookup that stores all unbound references.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);
			// A source of another type copies only the base properties. Each assignment goes
			// through the setters, so File references are moved and the set counts rise.
			var sourceItem = frameworkItem as BundleSettingTriggerSetter;
			if (sourceItem != null)
			{
				File = sourceItem.File;
				Property = sourceItem.Property;
				Value = sourceItem.Value;
			}
		}

		/// <summary>
		/// Merges properties from an instance of the BundleSettingTriggerSetter item 'self'.
		/// </summary>
		/// <param name="frameworkItem">The BundleSettingTriggerSetter instance to copy from.</param>
		/// <param name="unboundReferences">An unbound reference lookup that stores all unbound references.</param>
		/// <param name="mergeBoundXObjects">Indicates if the offline XObjects stored in XmlMapping objects on framework items should be merged in upon joining frameworkItem into the Source AST.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// The unbound references for the source are read before base.MergeFrom runs. The File
			// check below uses this set.
			HashSet<BindingItem> unboundReferencesForItem = unboundReferences[frameworkItem];
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			var sourceItem = frameworkItem as BundleSettingTriggerSetter;
			if (sourceItem != null)
			{
				// A null source File with a File reference still waiting to bind leaves this
				// item's File as it is. This keeps a pending reference from clearing a bound
				// target. Any other case copies the source File, null included.
				if (sourceItem.File == null && unboundReferencesForItem.Any(item => item.PropertyName == "File"))
				{
				}
				else
				{
					File = sourceItem.File;
				}
				var xElement = XmlMapping.GetXObject() as XElement;
				XName attributeName;
				if (xElement != null)
				{
					// The existing XML attributes are re-annotated with this item before the
					// values are copied. Each attribute then maps to the item it was merged into
					// rather than to the source.
					attributeName = XName.Get("Property");
					var xAttribute = xElement.Attribute(attributeName);
					if (xAttribute != null)
					{
						xAttribute.RemoveAnnotations<IFrameworkItem>();
						xAttribute.AddAnnotation(this);
					}
				}
				Property = sourceItem.Property;
				if (xElement != null)
				{
					attributeName = XName.Get("Value");
					var xAttribute = xElement.Attribute(attributeName);
					if (xAttribute != null)
					{
						xAttribute.RemoveAnnotations<IFrameworkItem>();
						xAttribute.AddAnnotation(this);
					}
				}
				Value = sourceItem.Value;
			}
		}

		/// <summary>
		/// Performs the emit XML for action.
		/// </summary>
		/// <param name="action">The action.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			// Nothing is written until the XML mapping is complete. Each property then rewrites
			// only its own attribute.
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForAction(action);
				if (action.PropertyName == "File")
				{
					File_EmitSingletonXml();
				}
				if (action.PropertyName == "Property")
				{
					Property_EmitSingletonXml();
				}
				if (action.PropertyName == "Value")
				{
					Value_EmitSingletonXml();
				}
			}
		}

		/// <summary>
		/// Performs the emit XML for action.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="index">The index of the item.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForProperty(propertyName, index);
				if (propertyName == "File")
				{
					File_EmitSingletonXml();
				}
				if (propertyName == "Property")
				{
					Property_EmitSingletonXml();
				}
				if (propertyName == "Value")
				{
					Value_EmitSingletonXml();
				}
			}
		}

		/// <summary>
		/// File EmitSingletonXml
		/// </summary>
		private void File_EmitSingletonXml()
		{
			XElement xElement = XmlMapping.GetXObject() as XElement;
			if (xElement != null)
			{
				// A null File removes the FileName attribute instead of writing an empty value.
				if (File == null)
				{
					var xAttribute = xElement.Attribute(XName.Get("FileName"));
					if (xAttribute != null)
					{
						xAttribute.Remove();
					}
				}
				else
				{
					XName xName = XName.Get("FileName");
					// The null branch of this expression cannot be reached because of the check
					// above. The attribute always gets the entry's scoped name.
					xElement.SetAttributeValue(xName, (File == null) ? string.Empty : File.ScopedName);
				}
			}
		}

		/// <summary>
		/// Property EmitSingletonXml
		/// </summary>
		private void Property_EmitSingletonXml()
		{
			XElement xElement = XmlMapping.GetXObject() as XElement;
			if (xElement != null)
			{
				// A null Property removes the attribute, so the XML never holds an empty Property.
				if (Property == null)
				{
					var xAttribute = xElement.Attribute(XName.Get("Property"));
					if (xAttribute != null)
					{
						xAttribute.Remove();
					}
				}
				else
				{
					XName xName = XName.Get("Property");
					xElement.SetAttributeValue(xName, Property == null ? string.Empty : Property.ToString());
				}
			}
		}

		/// <summary>
		/// Value EmitSingletonXml
		/// </summary>
		private void Value_EmitSingletonXml()
		{
			XElement xElement = XmlMapping.GetXObject() as XElement;
			if (xElement != null)
			{
				// A null Value removes the attribute rather than writing an empty string.
				if (Value == null)
				{
					var xAttribute = xElement.Attribute(XName.Get("Value"));
					if (xAttribute != null)
					{
						xAttribute.Remove();
					}
				}
				else
				{
					XName xName = XName.Get("Value");
					xElement.SetAttributeValue(xName, Value == null ? string.Empty : Value.ToString());
				}
			}
		}

		/// <summary>
		/// Creates the backing AST node for this IFrameworkItem.
		/// </summary>
		private void InitializeAstNode()
		{
		}

		#endregion

		#region Validation Interface Methods

		/// <summary>
		/// Adds item specific issues to the ErrorList.
		/// </summary>
		/// <param name="validationReporter">The object used to report errors/warnings.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
			// A missing File is not reported again when an unresolved-reference error for this
			// item's File is already listed. This avoids two errors for one missing attribute.
			if (File == null && !validationReporter.Errors.Any(error => error.ValidationCode == ValidationCode.ErrorCouldNotResolveReference && error.InvalidItem == this && error.PropertyName == "File"))
			{
				validationReporter.Report(this, "File", "FileName", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified, String.Format("Required property 'File' was not supplied for '{0}'.", ItemLabel), "Supply a value for 'File'. In Biml, supply the corresponding 'FileName' attribute.");
			}
			// Property counts as supplied once its setter has run at least once, even if it was
			// assigned null. A null Property therefore passes this check, while a null File fails
			// the check above.
			if (_countSetProperty < 1) {
				validationReporter.Report(this, "Property", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified, String.Format("Required property 'Property' was not supplied for '{0}'.", ItemLabel), "Supply a value for 'Property'.");
			}
			if (_countSetValue < 1) {
				validationReporter.Report(this, "Value", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified, String.Format("Required property 'Value' was not supplied for '{0}'.", ItemLabel), "Supply a value for 'Value'.");
			}
		}

		#endregion

		#region API

		/// <summary>
		/// Gets the element name used to serialize this node in Biml.
		/// </summary>
		/// <returns>
		/// The element name used to serialize this node in Biml.
		/// </returns>
		public override string GetSchemaLocalName()
		{
			// Inside a trigger's Setters collection the element is written as Setter. Anywhere
			// else it uses the base name.
			if (XmlMapping.PropertyName == "Setters")
				return "Setter";
			return base.GetSchemaLocalName();
		}

		/// <summary>
		/// Gets the scope boundaries that should be associated with binding items discovered on this IFrameworkItem during parsing.
		/// </summary>
		/// <returns>An ordered collection containing the IScopeBoundary items that should be associated with binding performed on this item or its children.</returns>
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// Binding on this item uses a single scope boundary, its own.
			var result = new List<IScopeBoundary>
						{
							ScopeBoundary
						};
			return result;
		}

		/// <summary>
		/// Copies all properties from the current instance and all of its children.
		/// </summary>
		/// <returns>An identical duplicate instance of the item.</returns>
		public override IFrameworkItem Duplicate()
		{
			return Duplicate(ParentItem);
		}

		/// <summary>
		/// Copies all properties from the current instance and all of its children.
		/// </summary>
		/// <param name="duplicateMapping">Dictionary that maps between source AST items and their duplicate copies created using this method.</param>
		/// <returns>An identical duplicate instance of the item.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return Duplicate(ParentItem, duplicateMapping);
		}

		/// <summary>
		/// Copies all properties from the current instance and all of its children.
		/// </summary>
		/// <param name="parentItem">The parent IFrameworkItem that the duplicate item will be added into.</param>
		/// <returns>An identical duplicate instance of the item.</returns>
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}

		/// <summary>
		/// Copies all properties from the current instance and all of its children.
		/// </summary>
		/// <param name="parentItem">The parent IFrameworkItem that the duplicate item will be added into.</param>
		/// <param name="duplicateMapping">Dictionary that maps between source AST items and their duplicate copies created using this method.</param>
		/// <returns>An identical duplicate instance of the item.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The symbol table fills the mapping, and after that call it must hold an entry for
			// this item. The lookups below depend on it.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		/// <summary>
		/// Copies all properties into an existing instance.
		/// </summary>
		/// <param name="targetItem">Existing instance to use when constructing the duplicate.</param>
		/// <param name="duplicateMapping">Dictionary that maps between source AST items and their duplicate copies created using this method.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			// Any instance of this type or a subclass is accepted. Null or another type throws
			// after the base copy has already run.
			if (targetItem == null || !typeof(BundleSettingTriggerSetter).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}
			BundleSettingTriggerSetter setterConversion = (BundleSettingTriggerSetter)targetItem;
			// When File points into the duplicated subtree, the duplicate refers to the copied
			// entry. Otherwise it shares the original entry.
			if (File == null)
			{
				setterConversion.File = null;
			}
			else if (duplicateMapping.ContainsKey(File))
			{
				setterConversion.File = (BundleFileEntry)duplicateMapping[File];
			}
			else
			{
				setterConversion.File = File;
			}
			setterConversion.Property = Property;
			setterConversion.Value = Value;
		}

		/// <summary>
		/// Creates a duplicate husk of the current instance and its parent chain. A husk includes only the properties/collections that are required to reference a specified child item, their AST child nodes and supporting bindings.
		/// </summary>
		/// <param name="parentItem">Existing instance to use as the parent item for the duplicate.</param>
		/// <returns>An item that includes a partial duplication of the current item and its parent chain.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// A husk carries only the XML mapping names. File, Property and Value stay unset, so a
			// husk fails Validate until they are set.
			var duplicate = new BundleSettingTriggerSetter(parentItem);
			duplicate.XmlMapping.PropertyName = XmlMapping.PropertyName;
			duplicate.XmlMapping.XmlElementName = XmlMapping.XmlElementName;
			return duplicate;
		}

		#endregion

		#region JSON

		/// <summary>
		/// Outputs the JSON representation of the item.
		/// </summary>
		/// <param name="builder">String builder to which to output the JSON representation of the item.</param>
		/// <param name="overrideProperties">List of name/value pair overrides for properties.</param>
		/// <param name="includeLeadingComma">Whether or not to include a leading comma when outputting the items properties and collections.</param>
		/// <param name="includeGuid">Whether or not to include the Guid in the generated JSON.</param>
		/// <param name="includeScopedName">Whether or not to include the ScopedName in the generated JSON.</param>
		/// <param name="camelCaseNames">Whether or not to render property names using camel casing.</param>
		/// <param name="includeObjectType">Whether or not to include the object type for referenceable items in the JSON output.</param>
		/// <param name="includeDefaultValues">Whether or not default values should be included in the output.</param>
		/// <param name="includeNullValues">Whether or not default values should be included in the output.</param>
		/// <param name="includeEmptyCollections">Whether or not empty collections should be included in the output.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			base.GetJson(builder,overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			if (File != null)
			{
				// File is written as the referenced entry's Guid, not its scoped name.
				// includeLeadingComma is passed by reference, so later writers know a field has
				// already been written.
				builder.AppendFormat("{0}\"{1}\": \"{2}\"", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "file" : "File", File.Guid);
				includeLeadingComma = true;
			}
			else if (includeNullValues)
			{
				builder.AppendFormat("{0}\"{1}\": null", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "file" : "File");
				includeLeadingComma = true;
			}
			if (Property != null || includeNullValues)
			{
				// A null Property is written as a bare JSON null. A non-null one is escaped and
				// quoted.
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "property" : "Property", Property == null ? "null" : "\"" + Property.ToString().JsonEscape() + "\"");
				includeLeadingComma = true;
			}
			if (Value != null || includeNullValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "value" : "Value", Value == null ? "null" : "\"" + Value.ToString().JsonEscape() + "\"");
				includeLeadingComma = true;
			}
		}

		#endregion

		#region Interface Methods

		/// <summary>
		/// Returns the ICustomAttributeProvider instance that can be used to get reflection information for the requested property name.
		/// </summary>
		/// <param name="input">An Xml ParsePath to follow on the current instance.</param>
		/// <returns>The resulting ICustomAttributeProvider returned after following the xml parse path.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// Only a single-segment path is matched here. Any path with a slash goes to the base
			// class. A null input throws from IndexOf.
			if (input.IndexOf("/", StringComparison.Ordinal) < 0)
			{
				switch (input)
				{
					// The XML attribute is named FileName, but it maps to the File property.
					case "FileName":
						return typeof(BundleSettingTriggerSetter).GetProperty("File");
					case "Property":
						return typeof(BundleSettingTriggerSetter).GetProperty("Property");
					case "Value":
						return typeof(BundleSettingTriggerSetter).GetProperty("Value");
				}
			}
			return BundleItem.GetReflectionInfoFromXmlParsePath(input);
		}

		/// <summary>
		/// Gets the reflection information for the current instance's potential parent properties.
		/// </summary>
		/// <returns>The PropertyInfo instances for all parent properties that are valid for the current instance.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
				var resultList = new List<PropertyInfo>();
				// A setter can only be placed in the Setters collection of a BundleSettingTrigger.
				resultList.Add(typeof(BundleSettingTrigger).GetProperty("Setters"));
				return resultList;
		}

		#endregion

		#region StructureEquals

		/// <summary>
		/// Compares this instance to another ignoring scoped names.
		/// </summary>
		/// <param name="value">Object to compare to.</param>
		/// <returns>True if this instance is equal to the provided object ignoring scoped names.</returns>
		public override bool StructureEquals(Object value)
		{
			var other = value as BundleSettingTriggerSetter;
			return other != null && StructureEquals(other);
		}

		/// <summary>
		/// Compares this instance to another ignoring scoped names.
		/// </summary>
		/// <param name="value">Object to compare to.</param>
		/// <returns>True if this instance is equal to the provided object ignoring scoped names.</returns>
		private bool StructureEquals(BundleSettingTriggerSetter value)
		{
			if (!base.StructureEquals(value))
			{
				return false;
			}

			// File is compared by reference, so two setters that point to different but equal
			// entries are not structurally equal. Property and Value are compared as strings by
			// value.
			if (File != value.File)
			{
				return false;
			}

			if (this.Property != value.Property)
			{
				return false;
			}

			if (this.Value != value.Value)
			{
				return false;
			}

			return true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the type name of the FrameworkItem.
		/// </summary>
		public static string FriendlyTypeNameStatic { get { return "BundleSettingTriggerSetter"; } }

		/// <summary>
		/// Gets the type name of the FrameworkItem.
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

		#endregion

		#region Long Form Properties

		/// <summary>
		/// Gets all of the items that are referenced by fields located within the defined successors of the current item.
		/// </summary>
		/// <returns>IEnumerable of IFrameworkItems referenced by defined successors.</returns>
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			var returnList = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
			returnList.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

			// Only File is a reference, so it is the only entry this item adds to the list.
			if (File != null)
			{
				returnList.Add(new Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>(this, "File", File));
			}
			return returnList;
		}

		#endregion

		#region Parsing and Resolution Methods

		/// <summary>
		/// Parses an attribute from an AST node representation and sets the appropriate fields and properties on the current object.
		/// </summary>
		/// <param name="attribute">The XAttribute that contains the AST node representation.</param>
		/// <param name="context">Context object used to track certain information that is needed during parsing.</param>
		protected override void ParseAttribute(XAttribute attribute, ParserContext context)
		{
			// FileName is not resolved here. A binding item is queued, and BindReference sets File
			// once the symbol table can look up the name.
			if (attribute.Name == (XName)"FileName")
			{
				var bindingItem = new BindingItem("File", FriendlyTypeName, context.LanguageSettings.AddToHeadOfCollectionByDefault, context.DisableXObjectRebinding, attribute, this, context.BimlFile, 0);
				context.UnboundReferences.Add(bindingItem);

			}
			else
			if (attribute.Name == (XName)"Property")
			{
				// The attribute is annotated with this item and the property name so that it can
				// be traced back to the property it set.
				var value = attribute.Value;
				Property = value;
				var data = attribute;
				data.AddAnnotation(this);
				data.AddAnnotation("Property");

			}
			else
			if (attribute.Name == (XName)"Value")
			{
				var value = attribute.Value;
				Value = value;
				var data = attribute;
				data.AddAnnotation(this);
				data.AddAnnotation("Value");

			}
			else
			{
				base.ParseAttribute(attribute, context);
			}
		}

		/// <summary>
		/// Binds object references and updates symbol tables related to the current instance and its children.
		/// </summary>
		/// <param name="symbolTable">The SymbolTable to use to resolve the reference.</param>
		/// <param name="propertyName">The name of the property holding the reference to be bound.</param>
		/// <param name="addToHeadOfCollectionByDefault">Indicates if this instance's parent collections should generally be added to the head.</param>
		/// <param name="value">The text value of the reference to be bound.</param>
		/// <param name="index">An optional index parameter used for adding to collections in the correct order.</param>
		/// <param name="disableXObjectRebinding">Indicates whether or not to disable the rebinding of the Biml offline XObjects. Disabling this is used when binding errors should be ignored. False by default.</param>
		/// <returns>True if the binding was successful, else False.</returns>
		protected override Boolean BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, Boolean disableXObjectRebinding)
		{
			if (propertyName == "File")
			{
				// A failed lookup falls through to the base class. A File reference that cannot be
				// found there returns the base result rather than true.
				var lookupValue = symbolTable.ScopedSearch(value, this, typeof(BundleFileEntry), false) as BundleFileEntry;
				if (lookupValue != null)
				{
					File = lookupValue;
					return true;
				}
			}

			return base.BindReference(symbolTable,propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
		}

		/// <summary>
		/// Force nulls an item that would normally have a default value.
		/// </summary>
		/// <param name="propertyName">Property name for the property to manually set to null.</param>
		/// <param name="collectionIndex">Index of the item that should be null.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void ForceNull(string propertyName, int collectionIndex)
		{
			// File is cleared here, and the base class is still called for every property name,
			// including File.
			if (propertyName == "File")
			{
				File = null;
			}
			base.ForceNull(propertyName,collectionIndex);
		}

		#endregion

		#region Default Values

		/// <summary>
		/// Gets the default value of type string.
		/// </summary>
		public static string PropertyDefaultValue { get { return null; } }

		/// <summary>
		/// Gets the default value of type string.
		/// </summary>
		public static string ValueDefaultValue { get { return null; } }

		/// <summary>
		/// Gets the default value based upon the property name as a string value.
		/// </summary>
		/// <param name="propertyName">The name of the property for which the default value is to be retrieved.</param>
		/// <returns>The default value.</returns>
		public static object GetDefaultValue(string propertyName)
		{
			switch (propertyName)
			{
				case "Property":
				return PropertyDefaultValue;
				case "Value":
				return ValueDefaultValue;
				default:
				return BundleItem.GetDefaultValue(propertyName);
			}
		}

		/// <summary>
		/// Gets the cast default value based upon the property name as a string value.
		/// </summary>
		/// <typeparam name="T">The type of the property for which the default value is to be retrieved.</typeparam>
		/// <param name="propertyName">The name of the property for which the default value is to be retrieved.</param>
		/// <returns>The default value.</returns>
		public static T GetDefaultValue<T>(string propertyName)
		{
			// The defaults shown are null, so this works for reference types. Asking for a value
			// type with one of these names throws when null is unboxed.
			return (T)BundleSettingTriggerSetter.GetDefaultValue(propertyName);
		}

		#endregion

		#region Convert To Biml Methods

		/// <summary>
		/// Gets a string that represents an offline Biml XmlMapping from the member field data.
		/// </summary>
		/// <param name="builder">StringBuilder to which the Biml fragment should be appended.</param>
		/// <param name="indentCount">Count of indentation to use when outputting the Biml fragment.</param>
		/// <param name="includeDefaultNamespace">Indicates if the default Biml Xmlns value should be added to the output.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			string item = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", item);
			GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace)
			{
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
			}
			// The element is self-closing unless there are child nodes, in which case it gets an
			// explicit closing tag.
			if (HasAnyBimlChildNodes())
			{
				builder.AppendLine(">");
				GetBimlChildFragment(builder, indentCount + 1);
				builder.AppendLine(indentCount, "</{0}>", item);
				return;
			}
			builder.AppendLine(" />");
		}

		/// <summary>
		/// Outputs Biml attributes.
		/// </summary>
		/// <param name="builder">StringBuilder to use to output data.</param>
		protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
		{
			base.GetBimlAttributeFragment(builder);

			// Unlike the singleton emitters, this always writes all three attributes and uses an
			// empty string for null. For example, a null Value gives Value="".
			builder.Append(" FileName=\"{0}\"", File == null ? string.Empty : UnencodedXml.EscapeXmlAttribute(File.ScopedName));
			builder.Append(" Property=\"{0}\"", Property == null ? string.Empty : UnencodedXml.EscapeXmlAttribute(Property.ToString()));
			builder.Append(" Value=\"{0}\"", Value == null ? string.Empty : UnencodedXml.EscapeXmlAttribute(Value.ToString()));
		}

		#endregion
	}
}
