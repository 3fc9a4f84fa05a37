/*
 * Holds a single string-valued Type property on a named bundle item and keeps it in step with its
 * XML element, JSON output, markup fragment, validation, copying and duplication. The Type setter
 * is the hub. ParseAttribute, CopyFrom, MergeFrom and DuplicateInto all assign through it, so each
 * of them bumps the set counter that Validate checks and raises change notifications unless they
 * are disabled. EmitXmlForAction and EmitXmlForProperty write the current value back into the
 * mapped XElement, but only after the mapping is complete. GetJson and GetBimlFragment serialize
 * the value without going through the XML mapping.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.Validation;
namespace Ixvatro.Flow.FlowFramework.Bundles
{
	public class BundleExtensionPointParameter : NamedBundleItem
	{
		[AstXNameBinding("Type", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string Type
		{
			get
			{
				return this._type;
			}
			set
			{
				// Read-only nodes ignore the assignment unless the global override flag is set, so
				// the counter below is not bumped and Validate can still report Type as missing.
				if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
				{
					return;
				}
				// Counted before any equality check, so assigning the same value, or null, still
				// counts as supplying Type for Validate.
				this._countSetType++;
				// With change infrastructure disabled, the value is stored without setting the
				// first-set flag and without raising notifications.
				if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
				{
					this._type = value;
					return;
				}
				// The first-set flag forces a notification on the first assignment even when the
				// value matches, for example setting null on a fresh node whose field is already
				// null.
				if (this._type != value || !this.__isNotFirstSet__type)
				{
					this.__isNotFirstSet__type = true;
					string oldValue = this._type;
					this._type = value;
					base.VulcanOnPropertyChanged("Type", oldValue, this._type);
					if (base.PropertyChangeNotificationTarget != null)
					{
						base.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Type"));
					}
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			if (propertyName == "Type")
			{
				return this.Type;
			}
			return base.GetPropertyValue(propertyName);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);
			BundleExtensionPointParameter ast = frameworkItem as BundleExtensionPointParameter;
			if (ast != null)
			{
				this.Type = ast.Type;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			BundleExtensionPointParameter ast = frameworkItem as BundleExtensionPointParameter;
			if (ast != null)
			{
				// Before assigning, any IFrameworkItem annotations on the existing Type attribute
				// are removed and this node is attached, so the attribute is annotated with the
				// merge target.
				XElement xElement = base.XmlMapping.GetXObject() as XElement;
				XName typeXName = XName.Get("Type");
				if (xElement != null)
				{
					XAttribute typeAttribute = xElement.Attribute(typeXName);
					if (typeAttribute != null)
					{
						typeAttribute.RemoveAnnotations(typeof(IFrameworkItem));
						typeAttribute.AddAnnotation(this);
					}
				}
				this.Type = ast.Type;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			// Until the XML mapping is complete, neither the base properties nor the Type
			// attribute are written.
			if (!base.XmlMapping.IsMappingComplete)
			{
				return;
			}
			base.EmitXmlForAction(action);
			if (action.PropertyName == "Type")
			{
				this.Type_EmitSingletonXml();
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			if (!base.XmlMapping.IsMappingComplete)
			{
				return;
			}
			base.EmitXmlForProperty(propertyName, index);
			if (propertyName == "Type")
			{
				this.Type_EmitSingletonXml();
			}
		}
		private void Type_EmitSingletonXml()
		{
			XElement xElement = base.XmlMapping.GetXObject() as XElement;
			if (xElement == null)
			{
				return;
			}
			// A null Type removes the attribute if it exists, and otherwise nothing happens. A
			// non-null Type goes through SetAttributeValue, which creates or replaces the
			// attribute.
			if (this.Type == null)
			{
				XAttribute typeAttribute = xElement.Attribute(XName.Get("Type"));
				if (typeAttribute != null)
				{
					typeAttribute.Remove();
					return;
				}
			}
			else
			{
				XName typeXName = XName.Get("Type");
				xElement.SetAttributeValue(typeXName, this.Type == null ? string.Empty : this.Type.ToString());
				return;
			}
		}
		private void InitializeAstNode()
		{
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
			// Checks the set counter, not the value, so an explicitly assigned null passes while a
			// never-assigned Type reports an error.
			if (this._countSetType < 1)
			{
				validationReporter.Report(this, "Type", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified, "Required property 'Type' was not supplied for '" + base.ItemLabel + "'.", "Supply a value for 'Type'.");
			}
		}
		public override string GetSchemaLocalName()
		{
			// Inside a parent's Parameters property the element is named Parameter; anywhere else
			// the base decides.
			if (base.XmlMapping.PropertyName == "Parameters")
			{
				return "Parameter";
			}
			return base.GetSchemaLocalName();
		}
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// Returns a one-entry list holding this node's ScopeBoundary.
			List<IScopeBoundary> provider = new List<IScopeBoundary> { this.ScopeBoundary };
			return provider;
		}
		public override IFrameworkItem Duplicate()
		{
			return this.Duplicate(base.ParentItem);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return this.Duplicate(base.ParentItem, duplicateMapping);
		}
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The mapping call must add an entry for this node, because both indexers below would
			// throw if it were missing. DuplicateInto then fills that entry, and the same object
			// is returned.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			this.DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			// Base copying runs first. A null target, or one that is neither this class nor a
			// subclass, then throws ArgumentException.
			if (targetItem == null || !typeof(BundleExtensionPointParameter).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}
			((BundleExtensionPointParameter)targetItem).Type = this.Type;
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Creates an empty node under the given parent that carries only the mapping's
			// property and element names. Type is left unassigned, so its set counter starts at
			// zero.
			return new BundleExtensionPointParameter(parentItem)
			{
				XmlMapping = 
				{
					PropertyName = base.XmlMapping.PropertyName,
					XmlElementName = base.XmlMapping.XmlElementName
				}
			};
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			// Writes nothing when Type is null unless null values are requested;
			// includeDefaultValues plays no part here.
			if (!((this.Type != null) | includeNullValues))
			{
				return;
			}
			// Example: with a prior property already written, camelCaseNames true and Type Int32,
			// this appends ,"type": "Int32" and then sets the comma flag for the next property.
			builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "type" : "Type", this.Type == null ? "null" : "\"" + Ixvatro.Utility.Online.JsonExtensions.JsonEscape(this.Type.ToString()) + "\"");
			includeLeadingComma = true;
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// Only the bare path Type is matched here; any other input, including any path with a
			// slash, goes to the base lookup.
			if (input.IndexOf("/", StringComparison.Ordinal) < 0 && input == "Type")
			{
				return typeof(BundleExtensionPointParameter).GetProperty("Type");
			}
			return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// Names the Parameters property of BundleExtensionPoint as the only property that can
			// own this item.
			return new List<PropertyInfo> { typeof(BundleExtensionPoint).GetProperty("Parameters") };
		}
		public override bool StructureEquals(object value)
		{
			BundleExtensionPointParameter frameworkItem = value as BundleExtensionPointParameter;
			if (frameworkItem == null)
			{
				return false;
			}
			return this.StructureEquals(frameworkItem);
		}
		private bool StructureEquals(BundleExtensionPointParameter value)
		{
			if (!base.StructureEquals(value))
			{
				return false;
			}
			// String == compares values ordinally and is case-sensitive, and two nulls count as
			// equal.
			if (this.Type != value.Type)
			{
				return false;
			}
			return true;
		}
		public static new string FriendlyTypeNameStatic
		{
			get
			{
				return "BundleExtensionPointParameter";
			}
		}
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName
		{
			get
			{
				return BundleExtensionPointParameter.FriendlyTypeNameStatic;
			}
		}
		protected override void ParseAttribute(XAttribute attribute, ParserContext context)
		{
			if (attribute.Name == "Type")
			{
				// Assigning through the setter means parsing counts as supplying Type. The
				// attribute is then annotated with this node and with the property name.
				this.Type = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("Type");
			}
			else
			{
				base.ParseAttribute(attribute, context);
			}
		}
		public static string TypeDefaultValue
		{
			get
			{
				return null;
			}
		}
		public static new object GetDefaultValue(string propertyName)
		{
			if (propertyName == "Type")
			{
				return BundleExtensionPointParameter.TypeDefaultValue;
			}
			return NamedBundleItem.GetDefaultValue(propertyName);
		}
		public new static T GetDefaultValue<T>(string propertyName)
		{
			// Casts the object result to T. For Type with T as string a null default casts fine,
			// but a non-nullable value type T throws on null.
			return (T)BundleExtensionPointParameter.GetDefaultValue(propertyName);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			string localName = this.GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", new object[]
			{
				localName
			});
			this.GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace)
			{
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"", new object[0]);
			}
			// With no child nodes the element closes itself; otherwise children are written one
			// indent deeper and closed with the same local name.
			if (!this.HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />", new object[0]);
				return;
			}
			builder.AppendLine(">", new object[0]);
			this.GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", new object[]
			{
				localName
			});
		}
		protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
		{
			base.GetBimlAttributeFragment(builder);
			// Always writes the attribute, so a null Type appears as Type="" here, whereas
			// Type_EmitSingletonXml removes the attribute instead.
			builder.Append(" Type=\"{0}\"", new object[]
			{
				UnencodedXml.EscapeXmlAttribute(this.Type == null ? string.Empty : this.Type.ToString())
			});
		}
		public BundleExtensionPointParameter(IFrameworkItem parentItem) : base(parentItem)
		{
			// InitializeAstNode has an empty body, so construction only runs the base constructor.
			this.InitializeAstNode();
		}
		private string _type;
		/// <summary>
		/// Set by the first notifying assignment and never cleared.
		/// </summary>
		private bool __isNotFirstSet__type;
		/// <summary>
		/// Counts setter calls that get past the read-only check; Validate only tests whether it
		/// has reached one.
		/// </summary>
		private int _countSetType;
	}
}
