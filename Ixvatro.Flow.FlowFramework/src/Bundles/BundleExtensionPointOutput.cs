/*
 * Holds a named bundle item whose one property, Type, is kept in step with its XML attribute, JSON
 * output and a serialized markup fragment. Parsing the attribute and copy, merge or duplicate
 * operations all assign through the Type setter, which counts assignments and raises change
 * notices. Validate uses that count to report a missing value. The emit methods write the value
 * back to the mapped XML element, but only once the mapping is complete.
 */
#pragma warning disable 0169
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Utility.Json;
using Ixvatro.Utility.Online;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using System;
using System.Text;
using System.Xml.Linq;
using System.ComponentModel;
using System.Reflection;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
	public  class BundleExtensionPointOutput:NamedBundleItem
	{
		/// <summary>
		/// _countSetType counts every assignment that gets past the read-only check, even one that
		/// repeats the current value, and Validate reads it. __isNotFirstSet__type makes the first
		/// assignment raise a change notice even when it equals the current value.
		/// </summary>
		private string _type; private bool __isNotFirstSet__type; private int _countSetType;
		public BundleExtensionPointOutput(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}
		[AstXNameBinding("Type", PropertyRole.Definition, SchemaType.Attribute, false)]
		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				// On a read-only node, without the global override, the assignment is silently
				// ignored: nothing is stored, counted or notified.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
					_countSetType++;
					// With change infrastructure disabled, the value is stored and counted but the
					// first-set flag stays false, so a later assignment of the same value still
					// notifies.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {_type = value; return;}
					// Example: a first assignment of null matches the initial null, but the flag
					// is still false, so the change notice is raised anyway.
					if (_type != value || !__isNotFirstSet__type)
					{
                        __isNotFirstSet__type = true;
                        var oldValue = _type;
						_type = value;
						VulcanOnPropertyChanged("Type", oldValue, _type);
						if (PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Type"));
						}
					}
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			// Any other name falls through to the base class lookup.
			if ("Type" == propertyName)
				return Type;
			return base.GetPropertyValue(propertyName);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void  CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);
			// If the source is a different type, only the base properties are copied.
			BundleExtensionPointOutput sourceOutput = frameworkItem as BundleExtensionPointOutput;
			if (sourceOutput != null)
			{
				Type = sourceOutput.Type;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void  MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			BundleExtensionPointOutput sourceOutput = frameworkItem as BundleExtensionPointOutput;
			if (sourceOutput != null)
			{
                // The Type attribute on this item's own mapped element is re-annotated with this
                // item before assigning. Lookups from that attribute then resolve to this item
                // rather than to whatever annotated it before.
                XElement element = XmlMapping.GetXObject() as XElement;
                XName typeXName = XName.Get("Type");
                if (element != null)
                {
                    XAttribute syntaxItem = element.Attribute(typeXName);
                    if (syntaxItem != null)
                    {
                        syntaxItem.RemoveAnnotations<IFrameworkItem>();
                        syntaxItem.AddAnnotation(this);
                    }
                }
				Type = sourceOutput.Type;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void  EmitXmlForAction(AstEnginePropertyAction action)
		{
			// Property changes made before the XML mapping completes are not written to the
			// element here.
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForAction(action);
				if (action.PropertyName == "Type")
				    Type_EmitSingletonXml();
			}
		}
		/// <summary>
		/// Use this method to commit property changes back to the Xml document that represents this object.
		/// </summary>
		/// <param name="propertyName">The name of the property to emit.</param>
		/// <param name="index">Used for non-singleton properties to denote which item in the collection has the value you wish to emit, set -1 for all.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void  EmitXmlForProperty(string propertyName, int index)
		{
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForProperty(propertyName, index);
				if (propertyName == "Type")
				    Type_EmitSingletonXml();
			}
		}
		
        /// <summary>
        /// A null Type removes the attribute entirely rather than leaving an empty one.
        /// </summary>
        void Type_EmitSingletonXml()
        {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null)
            {
                if (Type == null)
                {
                    XAttribute attribute = element.Attribute(XName.Get("Type"));
                    if (attribute != null) {attribute.Remove();}
                }
                else
                {
                    XName n = XName.Get("Type");
                    element.SetAttributeValue(n, Type == null ? String.Empty : Type.ToString());
                }
            }
        }
		private void InitializeAstNode() {}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void  Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
            // The check counts assignments, not the value. Setting Type to null still counts as
            // supplied, and parsing the attribute counts because it goes through the setter.
            if (_countSetType < 1)
            {
                validationReporter.Report(this, "Type", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified, "Required property 'Type' was not supplied for '" + ItemLabel + "'.", "Supply a value for 'Type'.");
            }
		}
		public override string GetSchemaLocalName()
		{
			// Inside the parent's Outputs collection the element is named Output; elsewhere the
			// base name applies.
			if (XmlMapping.PropertyName == "Outputs")
				return "Output";
			return base.GetSchemaLocalName();
		}
		public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary> {ScopeBoundary};
		}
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
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The symbol table call must place this item as a key in duplicateMapping. The next
			// two lines index it directly and would throw if it were absent.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			// The base copy runs before the target type is checked, so a wrong target type is only
			// rejected afterward.
			if (targetItem == null || !typeof(BundleExtensionPointOutput).IsAssignableFrom(targetItem.GetType())) 
                throw new ArgumentException("Provided target node is not of the correct type.");
            ((BundleExtensionPointOutput)targetItem).Type = Type;
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Creates an empty instance carrying only the XML property and element names; Type is
			// left unset, so its assignment count is zero.
			return new BundleExtensionPointOutput(parentItem){XmlMapping = {PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName}};
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
    	public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
    	{
    	    base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
        	// The property is skipped when null unless includeNullValues is set. The shared
        	// leading-comma flag is then set so later properties get a separator. Example: Type
        	// "A" with camelCaseNames and a preceding property appends ,"type": "A".
        	if((Type!=null)||includeNullValues){
            	builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "type" : "Type", Type == null ? "null" : "\"" + Type.ToString().JsonEscape() + "\"");
				includeLeadingComma = true;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// Only the bare name Type resolves here; any path containing a slash goes to the base
			// class.
			if (input.IndexOf("/", StringComparison.Ordinal) < 0 && input == "Type") return typeof(BundleExtensionPointOutput).GetProperty("Type");
			return NamedBundleItem.GetReflectionInfoFromXmlParsePath(input);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// BundleExtensionPoint.Outputs is the only listed parent property.
			return new List<PropertyInfo> { typeof(BundleExtensionPoint).GetProperty("Outputs") };
		}
		public override bool StructureEquals(object value)
		{
			BundleExtensionPointOutput bundleExtensionPointOutput = value as BundleExtensionPointOutput;
			return bundleExtensionPointOutput != null && this.StructureEquals(bundleExtensionPointOutput);
		}
		private bool StructureEquals(BundleExtensionPointOutput value)
		{
			if (!base.StructureEquals(value)) return false;
			// The string comparison is ordinal and case-sensitive, and two null values count as
			// equal.
			if (Type != value.Type) return false;
			return true;
		}
        public static string FriendlyTypeNameStatic {get{return "BundleExtensionPointOutput";}}
        [EditorBrowsable(EditorBrowsableState.Advanced), Browsable(false)]
        public override string FriendlyTypeName {get{return FriendlyTypeNameStatic;}}
        protected override void ParseAttribute(XAttribute attribute, Ixvatro.Flow.FlowFramework.Engine.ParserContext context)
		{
            // The attribute gets two annotations, this item and the property name, linking it back
            // to this object and to the Type property.
            if (attribute.Name == (XName)"Type")
            {
				Type = attribute.Value;
		        attribute.AddAnnotation(this);
		        attribute.AddAnnotation("Type");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
		}
		public static string TypeDefaultValue {get{return null;}}

		public static object GetDefaultValue(string propertyName)
		{
			if (propertyName == "Type") return TypeDefaultValue;
			return NamedBundleItem.GetDefaultValue(propertyName);
		}

		public static T GetDefaultValue<T>(string propertyName)
		{
			// For a value-type T, unboxing a null default throws NullReferenceException.
			return (T)GetDefaultValue(propertyName);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			string localName = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", localName);
			GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
			// With no child nodes, the element is closed with a self-closing tag.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", localName);
		}
		protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
		{
			base.GetBimlAttributeFragment(builder);
			// The attribute is always written, with null becoming an empty string, unlike the XML
			// emit, which removes it.
			builder.Append(" Type=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(Type == null ? String.Empty : Type.ToString()));
		}
	}
}
#pragma warning restore 0169
