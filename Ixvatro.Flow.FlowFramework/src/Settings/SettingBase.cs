/*
 * Gives every setting a required Name and an optional Namespace and keeps them in step with the
 * XML attributes they were read from, the Biml attributes written for them and their JSON form.
 * ParseAttribute reads the two attributes, the setters count assignments and raise change notices,
 * and the EmitXml methods write changes back to the mapped element once its mapping is complete.
 * The Duplicate entry points throw and must be overridden by concrete subclasses, while
 * DuplicateInto, CopyFrom and MergeFrom copy the two shared values for them. GetSchemaLocalName
 * picks the element name from the runtime subclass when the setting sits in a Settings collection.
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
	public abstract class SettingBase : AstNode {
		private string _name;
		/// <summary>
		/// False until the first notifying assignment. While it is false, Name raises change
		/// notices even when the value is unchanged, for example when null is assigned to a new
		/// node.
		/// </summary>
		private bool __isNotFirstSet__name;
		/// <summary>
		/// Counts each assignment that passes the read-only check, including repeats. Validate
		/// reports Name as missing while this is zero.
		/// </summary>
		private Int32 _countSetName;
		private String _namespace;
		/// <summary>
		/// Set only when an assignment actually changes Namespace. Namespace_EmitSingletonXml
		/// writes a non-null Namespace to XML only when this is true.
		/// </summary>
		private bool _isNamespaceExplicitlySet;
		private Int32 _countSetNamespace;
		private bool _isInBrokenLiveBimlScript;
		
		protected SettingBase( IFrameworkItem parentItem) : 
				base(parentItem) {
			this.InitializeAstNode();
		}
		
		[AstXNameBinding("Name", PropertyRole.Definition, SchemaType.Attribute, false)]
		/// <summary>
		/// Gets or sets the Name of the SettingBase.  Required.
		/// </summary>
		public string Name {
			get {
				return this._name;
			}
			set {
				// A read-only node ignores the assignment unless the global override is on, and
				// the counter then stays unchanged as well.
				if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
					this._countSetName = (this._countSetName + 1);
					// With notifications disabled, the value is stored silently and the first-set
					// flag stays false.
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
						this._name = value;
						return;
					}
					if (((this._name != value) 
								|| (this.__isNotFirstSet__name == false))) {
						this.__isNotFirstSet__name = true;
						string _oldValue = this._name;
						this._name = value;
						this.VulcanOnPropertyChanged("Name", _oldValue, this._name);
						if ((this.PropertyChangeNotificationTarget != null)) {
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
									this, new PropertyChangedEventArgs("Name"));
							// Bindings to ScopedName and ItemLabel receive a change notice on
							// every Name change.
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
									this, new PropertyChangedEventArgs("ScopedName"));
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
									this, new PropertyChangedEventArgs("ItemLabel"));
						}
					}
				}
			}
		}
		
		[AstXNameBinding("Namespace", PropertyRole.Definition, SchemaType.Attribute, false)]
		/// <summary>
		/// Gets or sets the Namespace of the SettingBase.  
		/// </summary>
		public string Namespace {
			get {
				return this._namespace;
			}
			set {
				// Unlike Name, Namespace has no first-set flag. Assigning the value it already
				// holds, such as null on a new node, raises no notice and does not mark it
				// explicit, though the counter still increases.
				if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
					this._countSetNamespace = (this._countSetNamespace + 1);
					if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
						// In silent mode the explicit flag still follows real changes, so later
						// XML emission behaves the same as with notifications on.
						if ((this._namespace != value)) {
							this._isNamespaceExplicitlySet = true;
						}
						this._namespace = value;
						return;
					}
					if ((this._namespace != value)) {
						string _oldValue = this._namespace;
						this._namespace = value;
						this._isNamespaceExplicitlySet = true;
						this.VulcanOnPropertyChanged("Namespace", _oldValue, this._namespace);
						if ((this.PropertyChangeNotificationTarget != null)) {
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
									this, new PropertyChangedEventArgs("Namespace"));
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
			if ((propertyName == "Name")) {
				return this.Name;
			}
			if ((propertyName == "Namespace")) {
				return this.Namespace;
			}
			return base.GetPropertyValue(propertyName);
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom( IFrameworkItem frameworkItem,  UnboundReferences unboundReferences) {
			base.CopyFrom(frameworkItem, unboundReferences);
			// A source that is not a SettingBase leaves both values untouched after the base
			// merge.
			SettingBase result = (frameworkItem as SettingBase);
			if ((result != null)) {
				this.Name = result.Name;
				this.Namespace = result.Namespace;
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom( IFrameworkItem frameworkItem,  UnboundReferences unboundReferences,  bool mergeBoundXObjects) {
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			SettingBase result = (frameworkItem as SettingBase);
			if ((result != null)) {
				// Before each value is replaced, the matching attribute on this node's mapped
				// element drops its IFrameworkItem annotations and is annotated with this node, so
				// the attribute is linked to this node when the new value is assigned.
				XElement xObject = (this.XmlMapping.GetXObject() as XElement);
				XName __xName = XName.Get("Name");
				if ((xObject != null)) {
					XAttribute __xAttribute = xObject.Attribute(__xName);
					if ((__xAttribute != null)) {
						__xAttribute.RemoveAnnotations(typeof(IFrameworkItem));
						__xAttribute.AddAnnotation(this);
					}
				}
				this.Name = result.Name;
				__xName = XName.Get("Namespace");
				if ((xObject != null)) {
					XAttribute __xAttribute = xObject.Attribute(__xName);
					if ((__xAttribute != null)) {
						__xAttribute.RemoveAnnotations(typeof(IFrameworkItem));
						__xAttribute.AddAnnotation(this);
					}
				}
				this.Namespace = result.Namespace;
			}
		}
		
		/// <summary>
		/// Applies the changes from a property action to the corresponding XObject.
		/// </summary>
		/// <param name="action"> Action to emit.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction( AstEnginePropertyAction action) {
			// Emission is skipped entirely until the XML mapping is complete. The base properties
			// are emitted first, then Name or Namespace when the action names them.
			if (this.XmlMapping.IsMappingComplete) {
				base.EmitXmlForAction(action);
				if ((action.PropertyName == "Name")) {
					this.Name_EmitSingletonXml();
				}
				if ((action.PropertyName == "Namespace")) {
					this.Namespace_EmitSingletonXml();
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
				if ((propertyName == "Name")) {
					this.Name_EmitSingletonXml();
				}
				if ((propertyName == "Namespace")) {
					this.Namespace_EmitSingletonXml();
				}
			}
		}
		
		private void Name_EmitSingletonXml() {
			XElement xObject = (this.XmlMapping.GetXObject() as XElement);
			if ((xObject != null)) {
				// default(string) is null, so a null Name removes the attribute, while an empty
				// string is written as Name="".
				if ((default(string) == this.Name)) {
					XAttribute __xAttribute = xObject.Attribute(XName.Get("Name"));
					if ((__xAttribute != null)) {
						__xAttribute.Remove();
						return;
					}
				}
				else {
					XName __xName = XName.Get("Name");
					xObject.SetAttributeValue(__xName, ((null 
									== this.Name) 
									? (string.Empty) 
									: this.Name));
				}
			}
		}
		
		private void Namespace_EmitSingletonXml() {
			XElement xObject = (this.XmlMapping.GetXObject() as XElement);
			if ((xObject != null)) {
				// A null Namespace removes the attribute if it is present.
				if ((null == this.Namespace)) {
					XAttribute __xAttribute = xObject.Attribute(XName.Get("Namespace"));
					if ((__xAttribute != null)) {
						__xAttribute.Remove();
						return;
					}
				}
				else {
					XName __xName = XName.Get("Namespace");
					// A non-null Namespace is written only when it was explicitly set; otherwise
					// the element's XML is left as it is.
					if (this._isNamespaceExplicitlySet) {
						xObject.SetAttributeValue(__xName, ((null 
										== this.Namespace) 
										? (string.Empty) 
										: this.Namespace));
					}
				}
			}
		}
		
		private void InitializeAstNode() {
		}

		/// <summary>
		/// Gets or sets a value indicating if this <see cref="SettingBase" /> instance
		/// participates in a scope that has been marked as containing LiveBimlScript in a
		/// state where the LiveBimlScript could not be converted to C#.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override bool IsInBrokenLiveBimlScript {
			get {
				return this._isInBrokenLiveBimlScript;
			}
			set {
				// Only a real change notifies. The notification target is told that TemplateIcon16
				// changed, while the local change event uses this property's own name.
				if ((this._isInBrokenLiveBimlScript != value)) {
					bool _oldValue = this._isInBrokenLiveBimlScript;
					this._isInBrokenLiveBimlScript = value;
					this.VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", _oldValue, this._isInBrokenLiveBimlScript);
					if ((this.PropertyChangeNotificationTarget != null)) {
						this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(
								this, new PropertyChangedEventArgs("TemplateIcon16"));
					}
				}
			}
		}

		/// <summary>
		/// Walks the object graph and runs any available node validation code.
		/// </summary>
		/// <param name="validationReporter"> Used to collect validation results.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void Validate( ValidationReporter validationReporter) {
			base.Validate(validationReporter);
			// Zero means Name was never assigned through the setter, and assigning null still
			// counts as supplied. Example: a parsed element with Name="" passes, while one without
			// the attribute is reported unless other code assigns Name.
			if ((this._countSetName < 1)) {
				validationReporter.Report(
						this, 
						"Name", 
						Severity.Error, 
						ValidationCode.ErrorRequiredPropertyNotSpecified, ("Required property \'Name\' was not supplied for \'" 
								+ (this.ItemLabel + "\'.")), 
						"Supply a value for \'Name\'.");
			}
		}
		
        /// <summary> Gets the XSD schema namespace local name associated with this element type.</summary>
		public override string GetSchemaLocalName() {
			// Inside a Settings collection, or with no mapping property, the element name comes
			// from the runtime type, and a subclass not listed below yields null. Everywhere else
			// the base decides.
			if (((this.XmlMapping.PropertyName == "Settings") 
						|| (null == this.XmlMapping.PropertyName))) {
				SettingBase _candidateObject = this;
				string _returnValue = null;
				// The checks run in order, so a class deriving from one of these types takes that
				// type's name.
				if ((_candidateObject is  BooleanSetting)) {
					_returnValue = ("BooleanSetting");
				}
				else if ((_candidateObject is  Int32Setting)) {
					_returnValue = ("Int32Setting");
				}
				else if ((_candidateObject is  Int64Setting)) {
					_returnValue = ("Int64Setting");
				}
				else if ((_candidateObject is  StringSetting)) {
					_returnValue = ("StringSetting");
				}
				return _returnValue;
			}
			return base.GetSchemaLocalName();
		}
		
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
			return new  List<IScopeBoundary> {ScopeBoundary};
		}
		
		public override IFrameworkItem Duplicate() {
			// Each Duplicate overload and DuplicateHusk throw here, and concrete subclasses such
			// as BooleanSetting replace them. DuplicateInto below is shared and is reached from
			// their overrides through base.
			throw new  System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate( Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			throw new  System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		
		public override IFrameworkItem Duplicate( IFrameworkItem parentItem) {
			throw new  System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate( IFrameworkItem parentItem,  Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			throw new  System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto( IFrameworkItem targetItem,  Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			// The base copy runs first. A null target, or one that is not a SettingBase, then
			// raises ArgumentException before anything is assigned here.
			base.DuplicateInto(targetItem, duplicateMapping);
			if (((null == targetItem) 
						|| (typeof(SettingBase).IsAssignableFrom(targetItem.GetType()) == false))) {
				throw new  System.ArgumentException("Provided target node is not of the correct type.");
			}
			SettingBase result = ((SettingBase)(targetItem));
			// Assigning through the setters increments the target's counters, so the copy passes
			// the required-Name check even if the source never set Name.
			result.Name = this.Name;
			result.Namespace = this.Namespace;
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk( IFrameworkItem parentItem) {
			throw new  System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson( StringBuilder builder,  Dictionary<string, string> overrideProperties,  ref bool includeLeadingComma,  bool includeGuid,  bool includeScopedName,  bool camelCaseNames,  bool includeObjectType,  bool includeDefaultValues,  bool includeNullValues,  bool includeEmptyCollections) {
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			// A null value is skipped unless includeNullValues is set, in which case it is written
			// as the JSON literal null; strings are escaped and quoted. Example: Name "Flag",
			// Namespace null, includeNullValues false and includeLeadingComma false give "Name":
			// "Flag" and set includeLeadingComma to true.
			if (((null != this.Name) 
						|| includeNullValues)) {
				builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma 
								? "," 
								: string.Empty), (camelCaseNames 
								? "name" 
								: "Name"), ((null == this.Name) 
								? "null" 
								: ("\"" + (JsonExtensions.JsonEscape(this.Name) + "\""))));
				includeLeadingComma = true;
			}
			if (((null != this.Namespace) 
						|| includeNullValues)) {
				builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma 
								? "," 
								: string.Empty), (camelCaseNames 
								? "namespace" 
								: "Namespace"), ((null == this.Namespace) 
								? "null" 
								: ("\"" + (JsonExtensions.JsonEscape(this.Namespace) + "\""))));
				includeLeadingComma = true;
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static  System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath( string input) {
			// Only single-step paths are matched here. Any path containing a slash, and any other
			// name, is passed to AstNode.
			if ((input.IndexOf("/", System.StringComparison.Ordinal) < 0)) {
				if ((input == "Name")) {
					return typeof(SettingBase).GetProperty("Name");
				}
				if ((input == "Namespace")) {
					return typeof(SettingBase).GetProperty("Namespace");
				}
			}
			return AstNode.GetReflectionInfoFromXmlParsePath(input);
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static  IEnumerable<PropertyInfo> GetPotentialParentProperties() {
			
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
			SettingBase settingBaseValue = (value as SettingBase);
			
			// Null and objects of any other type compare unequal.
			return ((settingBaseValue != null) && this.StructureEquals(settingBaseValue));
		}
		
		private bool StructureEquals( SettingBase value) {
			if ((base.StructureEquals(value) == false)) {
				return false;
			}
			// The string == operator compares ordinally, so names that differ only in case are
			// unequal.
			if ((this.Name != value.Name)) {
				return false;
			}
			if ((this.Namespace != value.Namespace)) {
				return false;
			}
			return true;
		}
		
		/// <summary> Gets the friendly name of the type instance.</summary>
		/// <returns> If one has been defined, using FriendlyNameAttribute to decorate the type.  Otherwise, it returns type.FullName.</returns>
		public static string FriendlyTypeNameStatic {
			get {
				return "SettingBase";
			}
		}
		
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName {
			get {
				return FriendlyTypeNameStatic;
			}
		}

		protected override void ParseAttribute( XAttribute attribute,  ParserContext context) {
			// Each recognised attribute is annotated with this node and the property name, which
			// links the XML attribute back to the property. Parsing through the setter counts as
			// supplied even for an empty value, and unrecognised attributes go to the base parser.
			if ((attribute.Name == "Name")) {
				this.Name = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("Name");
				return;
			}
			if ((attribute.Name == "Namespace")) {
				this.Namespace = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("Namespace");
				return;
			}
			base.ParseAttribute(attribute, context);
		}
		
		public static string NameDefaultValue {
			get {
				return null;
			}
		}
		
		public static string NamespaceDefaultValue {
			get {
				return null;
			}
		}
		
		public new static object GetDefaultValue( string propertyName) {
			if ((propertyName == "Name")) {
				return NameDefaultValue;
			}
			if ((propertyName == "Namespace")) {
				return NamespaceDefaultValue;
			}
			return AstNode.GetDefaultValue(propertyName);
		}
		
		/// <summary>
		/// Casts the boxed default, so the caller must ask for a type that matches the property.
		/// </summary>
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
			builder.Append(indentCount, "<{0}", _schemaLocalName);
			GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace) {
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
			}
			if ((!this.HasAnyBimlChildNodes())) {
				builder.AppendLine(" />");
				return;
			}
			// Children go on their own lines: a line break after the opening tag, children one
			// level deeper, and the closing tag back at the original indent.
			builder.AppendLine(">");
			GetBimlChildFragment(builder, (indentCount + 1));
			builder.AppendLine(indentCount, "</{0}>", _schemaLocalName);
		}
		
		/// <summary>
		/// The Biml fragment for the attributes of this element.
		/// </summary>
		/// <param name="builder">Used for indent management.</param>
		protected override void GetBimlAttributeFragment( CulturedStringBuilder builder) {
			base.GetBimlAttributeFragment(builder);
			// Name is always written, with null written as an empty value, because it is required,
			// while Namespace is left out entirely when null. Both values pass through
			// EscapeXmlAttribute before being placed inside the quotes.
			builder.Append(" Name=\"{0}\"", UnencodedXml.EscapeXmlAttribute(((null 
							== this.Name) 
							? (string.Empty) 
							: (this.Name))));
			if ((null != this.Namespace)) {
				builder.Append(" Namespace=\"{0}\"", UnencodedXml.EscapeXmlAttribute(((null 
								== this.Namespace) 
								? (string.Empty) 
								: (this.Namespace))));
			}
		}
	}
}
