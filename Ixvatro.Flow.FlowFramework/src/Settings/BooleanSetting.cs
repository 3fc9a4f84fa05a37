/*
 * Holds one boolean setting value on top of the named setting base and keeps it in step with the
 * XML it was parsed from, the Biml text it writes and its JSON form. The value lives as element
 * text: ParseSelf reads it in, Value_EmitSingletonXml writes later changes back through the XML
 * mapping, and GetBimlFragment writes it between the opening and closing tags. The copy, merge,
 * emit, validate, duplicate, JSON and equality overrides call the SettingBase version first, so
 * Name and Namespace are handled before Value. A counter of accepted assignments lets Validate
 * report the value as missing when nothing ever set it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Settings {
	public class BooleanSetting : SettingBase {
		private bool _value;
		/// <summary>
		/// False until the first accepted assignment with notifications enabled. While it is false,
		/// an assignment raises change notices even when the new value equals the current one.
		/// </summary>
		private bool __isNotFirstSet__value;
		/// <summary>
		/// Counts every assignment that passes the read-only check, including repeats of the same
		/// value. Validate treats zero as the value never having been supplied.
		/// </summary>
		private Int32 _countSetValue;
		
		public BooleanSetting( IFrameworkItem parentItem) : 
				base(parentItem) {
			this.InitializeAstNode();
		}
		
		[AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
		public bool Value {
			get {
				return this._value;
			}
			set {
				// When the node is read-only and the global override is off, the assignment is
				// dropped silently, and neither the value nor the counter changes.
				if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
					this._countSetValue = (this._countSetValue + 1);
					// With the change infrastructure disabled, the value is stored without notices
					// and without setting the first-set flag, so the next notifying assignment is
					// still treated as the first.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
						this._value = value;
						return;
					}
					// Example: on a new node _value is false, and assigning false passes this test
					// because the flag is still false, raising a change from false to false; a
					// second false assignment is then skipped.
					if (((this._value != value) 
								|| (this.__isNotFirstSet__value == false))) {
						this.__isNotFirstSet__value = true;
						bool _oldValue = this._value;
						this._value = value;
						this.VulcanOnPropertyChanged("Value", _oldValue, this._value);
						if ((this.PropertyChangeNotificationTarget != null)) {
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
									this, new PropertyChangedEventArgs("Value"));
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets a property value based off the specified property name
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue( string propertyName) {
			if ((propertyName == "Value")) {
				return this.Value;
			}
			return base.GetPropertyValue(propertyName);
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom( IFrameworkItem frameworkItem,  UnboundReferences unboundReferences) {
			base.CopyFrom(frameworkItem, unboundReferences);
			// A source of another SettingBase type still gets Name and Namespace copied by the
			// base call; only Value is skipped.
			BooleanSetting result = (frameworkItem as BooleanSetting);
			if ((result != null)) {
				// Assigning through the property counts as a supply for Validate, even when the
				// source never had its own value set.
				this.Value = result.Value;
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom( IFrameworkItem frameworkItem,  UnboundReferences unboundReferences,  bool mergeBoundXObjects) {
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			BooleanSetting result = (frameworkItem as BooleanSetting);
			if ((result != null)) {
				this.Value = result.Value;
			}
		}
		
		/// <summary>
		/// Applies the changes from a property action to the corresponding XObject.
		/// </summary>
		/// <param name="action"> Action to emit.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction( AstEnginePropertyAction action) {
			// Nothing is written while the XML mapping is incomplete, including the base
			// properties.
			if (this.XmlMapping.IsMappingComplete) {
				base.EmitXmlForAction(action);
				if ((action.PropertyName == "Value")) {
					this.Value_EmitSingletonXml();
				}
			}
		}
		
		/// <summary>
		/// Applies the changes from a property to the corresponding XObject.
		/// </summary>
		/// <param name="propertyName"> Name of the property to emit Xml for.</param>
		/// <param name="index"> Currently not used.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty( string propertyName,  int index) {
			if (this.XmlMapping.IsMappingComplete) {
				base.EmitXmlForProperty(propertyName, index);
				if ((propertyName == "Value")) {
					this.Value_EmitSingletonXml();
				}
			}
		}
		
		/// <summary>
		/// Writes Value as the element's text in lowercase, so True becomes "true", a form
		/// ParseSelf reads back. XElement.SetValue replaces the element's existing content.
		/// </summary>
		private void Value_EmitSingletonXml() {
			XElement xObject = (this.XmlMapping.GetXObject() as XElement);
			if ((xObject != null)) {
				xObject.SetValue(this.Value.ToString().ToLowerInvariant());
			}
		}
		
		private void InitializeAstNode() {
		}

		/// <summary>
		/// Walks the object graph and runs any available node validation code.
		/// </summary>
		/// <param name="validationReporter"> Used to collect validation results.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void Validate( ValidationReporter validationReporter) {
			base.Validate(validationReporter);
			// Zero means no assignment ever passed the read-only check, whether from parsing,
			// copying or direct code. An explicit false still counts as supplied.
			if ((this._countSetValue < 1)) {
				validationReporter.Report(
						this, 
						"Value", 
						Severity.Error, 
						ValidationCode.ErrorRequiredPropertyNotSpecified, ("Required property \'Value\' was not supplied for \'" 
								+ (this.ItemLabel + "\'.")), 
						"Supply a value for \'Value\'.");
			}
		}
		
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
			return new  List<IScopeBoundary> {ScopeBoundary};
		}
		
		public override IFrameworkItem Duplicate() {
			// All Duplicate overloads funnel into the two-argument form. Without a parent
			// argument, the copy is given the same parent as this node.
			return this.Duplicate(this.ParentItem);
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate( Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			return this.Duplicate(this.ParentItem, duplicateMapping);
		}
		
		public override IFrameworkItem Duplicate( IFrameworkItem parentItem) {
			Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping = new  Dictionary<IFrameworkItem, IFrameworkItem>();
			return this.Duplicate(parentItem, duplicateMapping);
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate( IFrameworkItem parentItem,  Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			// The symbol table call is expected to leave an entry for this node in
			// duplicateMapping. The two indexer reads below throw KeyNotFoundException if it does
			// not.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			this.DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto( IFrameworkItem targetItem,  Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			base.DuplicateInto(targetItem, duplicateMapping);
			// A null target, or one that is not a BooleanSetting, raises ArgumentException before
			// Value is copied.
			if (((null == targetItem) 
						|| (typeof(BooleanSetting).IsAssignableFrom(targetItem.GetType()) == false))) {
				throw new  System.ArgumentException("Provided target node is not of the correct type.");
			}
			BooleanSetting result = ((BooleanSetting)(targetItem));
			result.Value = this.Value;
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk( IFrameworkItem parentItem) {
			// The husk keeps only the XML mapping names, so its Value is false and is not counted
			// as supplied until something assigns it.
			return new BooleanSetting(parentItem) {
					XmlMapping = {
							PropertyName = this.XmlMapping.PropertyName, 
							XmlElementName = this.XmlMapping.XmlElementName
					}
			};
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson( StringBuilder builder,  Dictionary<string, string> overrideProperties,  ref bool includeLeadingComma,  bool includeGuid,  bool includeScopedName,  bool camelCaseNames,  bool includeObjectType,  bool includeDefaultValues,  bool includeNullValues,  bool includeEmptyCollections) {
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			// A false value is omitted unless defaults are requested, because false is the
			// default. Example: Value true, camelCaseNames true and includeLeadingComma true
			// append ,"value": true and leave includeLeadingComma true for the next writer.
			if ((this.Value 
						|| includeDefaultValues)) {
				builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma 
								? "," 
								: string.Empty), (camelCaseNames 
								? "value" 
								: "Value"), this.Value.ToString().ToLowerInvariant());
				includeLeadingComma = true;
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public new static  System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath( string input) {
			// "__self" is the path bound to Value by its AstXNameBinding attribute and stands for
			// the element's own text. Every other path is resolved by SettingBase.
			if (((input.IndexOf("/", System.StringComparison.Ordinal) < 0) 
						&& (input == "__self"))) {
				return typeof(BooleanSetting).GetProperty("Value");
			}
			return SettingBase.GetReflectionInfoFromXmlParsePath(input);
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public new static  IEnumerable<PropertyInfo> GetPotentialParentProperties() {
			
			// The only listed parent property is the Settings collection of Configuration.
			return new List<PropertyInfo> {
					typeof(Configuration).GetProperty("Settings")
			};
		}

		/// <summary>
		/// Checks if this and another object have equal structure.
		/// </summary>
		/// <param name="value"> Object to compare against.</param>
		/// <returns>True if equal.</returns>
		public override bool StructureEquals( object value) {
			BooleanSetting booleanSettingValue = (value as BooleanSetting);
			
			// Null and objects of any other type compare unequal.
			return ((booleanSettingValue != null) && this.StructureEquals(booleanSettingValue));
		}
		
		private bool StructureEquals( BooleanSetting value) {
			if ((base.StructureEquals(value) == false)) {
				return false;
			}
			if ((this.Value != value.Value)) {
				return false;
			}
			return true;
		}
		
		/// <summary> Gets the friendly name of the type instance.</summary>
		/// <returns> If one has been defined, using FriendlyNameAttribute to decorate the type.  Otherwise, it returns type.FullName.</returns>
		public new static string FriendlyTypeNameStatic {
			get {
				return "BooleanSetting";
			}
		}
		
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName {
			get {
				return BooleanSetting.FriendlyTypeNameStatic;
			}
		}

		protected override void ParseSelf( XElement selfElement,  ParserContext context) {
			bool parsedValue;
			// All direct text nodes are joined and parsed; CDATA is included because XCData
			// derives from XText. Text that bool.TryParse rejects, such as "yes" or empty content,
			// leaves Value unchanged and uncounted, so Validate later reports it as missing.
			if (bool.TryParse(string.Join(string.Empty, System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Select<System.Xml.Linq.XText, string>(System.Linq.Enumerable.OfType<System.Xml.Linq.XText>(selfElement.Nodes()), i => i.Value))), out parsedValue)) {
				this.Value = parsedValue;
			}
			// The element is annotated with this node and the property name, which ties the
			// element text back to Value.
			selfElement.AddAnnotation(this);
			selfElement.AddAnnotation("Value");
			// Child elements are still passed to ParseChild, even though the value itself lives in
			// the text.
			foreach (XElement childElement in selfElement.Elements()) {
				this.ParseChild(childElement, context);
			}
		}
		
		public static bool ValueDefaultValue {
			get {
				return false;
			}
		}
		
		public new static object GetDefaultValue( string propertyName) {
			if ((propertyName == "Value")) {
				return ValueDefaultValue;
			}
			return SettingBase.GetDefaultValue(propertyName);
		}
		
		public new static T GetDefaultValue<T>( string propertyName) {
			return ((T)(GetDefaultValue(propertyName)));
		}

		/// <summary>
		/// The Biml fragment for this element and all its children.
		/// </summary>
		/// <param name="builder">Used for indent management.</param>
		/// <param name="indentCount">The depth of the tree the element is being serialized with.  Used to determine indenting.</param>
		/// <param name="includeDefaultNamespace">True to include the xmlns declaration.  Only true with the depth equals zero.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment( CulturedStringBuilder builder,  int indentCount,  bool includeDefaultNamespace) {
			string _schemaLocalName = this.GetSchemaLocalName();
			// Unlike the base, the opening tag gets no line break and the closing tag no indent,
			// so the value sits inline, for example <BooleanSetting
			// Name="Debug">true</BooleanSetting>.
			builder.Append(indentCount, "<{0}", _schemaLocalName);
			GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace) {
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
			}
			// HasAnyBimlChildNodes returns true for this type, so the self-closing branch is not
			// taken here.
			if ((!this.HasAnyBimlChildNodes())) {
				builder.AppendLine(" />");
				return;
			}
			builder.Append(">");
			GetBimlChildFragment(builder, (indentCount + 1));
			builder.AppendLine("</{0}>", _schemaLocalName);
		}
		
        /// <summary>
        /// Gets the Biml tag fragment, and returns true to indicate there
        /// were child nodes.
        /// </summary>
        /// <param name="builder">Used for indent management.</param>
        /// <param name="indentCount">The depth of the tree the element is being serialized with.  Used to determine indenting.</param>
		/// <returns>True if child nodes</returns>
		protected override bool GetBimlChildFragment( CulturedStringBuilder builder,  int indentCount) {
			// Any base child output comes before the value text, and the method always reports
			// that child nodes were written.
			base.GetBimlChildFragment(builder, indentCount);
			bool nodesProcessed = true;
			builder.Append(this.Value.ToString().ToLowerInvariant());
			return nodesProcessed;
		}
		
		/// <summary>
		/// Always true, because the value text counts as element content.
		/// </summary>
		protected override bool HasAnyBimlChildNodes() {
			return true;
		}
	}
}
