using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Xml;
namespace Ixvatro.Flow.FlowFramework.Bundles
{
    ///<summary>
    ///Bundle framework node containing a string value.
    ///</summary>
    #pragma warning disable 108, 114, 618
    public class BundleStringSetting: BundleSettingBase
    {
        string _value;
        bool _isValueExplicitlySet;
        int _countSetValue = 0;
        bool _isMasked;
        bool _isIsMaskedExplicitlySet;
        int _countSetIsMasked = 0;
        ///<summary>
        ///Bundle framework node containing a string value.
        ///</summary>
        public BundleStringSetting(IFrameworkItem parentItem): 
                base(parentItem)
        {
            InitializeAstNode();
        }
        ///<summary>
        ///Event handler, triggered when Value changes. 
        ///</summary>
        private void UserOnValueChanged(string oldValue, string value)
        {
            // BEGIN USER CODE
            foreach (BundleSettingTrigger trigger in Triggers)
            {
                // Ordinal, case-sensitive comparison. A null Value matches only a trigger whose
                // Value is also null.
                if (trigger.Value == value)
                {
                    trigger.Apply();
                }
            }
            // END USER CODE
        }
        /// <summary>
        /// Sets the value of this setting.
        /// </summary>
        public override void SetValue(object value)
        {
            base.SetValue(value);
            // Null stays null rather than becoming an empty string. Any other object is stored as
            // its ToString text, so the number 5 becomes "5". Base handling runs before Value is
            // assigned.
            Value = value == null ? null : value.ToString();
        }

        /// <summary>
        /// Gets the value of this setting.
        /// </summary>
        public override object GetValue()
        {
            // Never returns null: an unset or null Value reads as an empty string, so callers of
            // this method cannot tell the two apart.
            return GetStringValue();
        }

        private string GetStringValue()
        {
            return (Value ?? string.Empty);
        }

        public override string GetJsonValue()
        {
            // Always produces a quoted JSON string; a null Value gives "".
            return "\"" + EscapeJsonValue(GetStringValue()) + "\"";
        }

        private string EscapeJsonValue(string value)
        {
            if (value == null) return string.Empty;
            char BACKSPACE = '\u0008';
            char FORM_FEED = '\u000C';

            // Backslashes are escaped first. Otherwise the backslashes added for quotes and
            // control characters would be doubled again, turning a quote into \\\" instead of \".
            // For example, a"b\c becomes a\"b\\c.
            return value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace(BACKSPACE.ToString(), "\\b")
                .Replace(FORM_FEED.ToString(), "\\f")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }

        ///<summary>
        ///The primitive value this bundle setting represents.
        ///</summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Writes to a read-only node are dropped without an exception and without moving
                // the counter, unless the global override is on.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetValue++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // The flag is raised only by a real change, even while events are
                        // disabled. Assigning null to a fresh setting leaves it unset.
                        if(_value != value) _isValueExplicitlySet = true;
                        _value = value;
                        return;
                    }
                    // String inequality compares content, so assigning an equal string held in a
                    // different instance is a no-op. Null and the empty string count as different
                    // values.
                    if (_value != value)
                    {
                        string __oldValue = _value;
                        _value = value;
                        // The field and flag change before any notification, so listeners and the
                        // markup writer see the new state. Triggers run last, only after a real
                        // change.
                        _isValueExplicitlySet = true;
                        VulcanOnPropertyChanged("Value", __oldValue, _value);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this,
                                new PropertyChangedEventArgs("Value"));
                        }
                        UserOnValueChanged(__oldValue, _value);
                    }
                }
            }
        }
        ///<summary>
        ///Indicated if the value of this setting is masked.
        ///</summary>
        [AstXNameBinding("IsMasked", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsMasked
        {
            get
            {
                return _isMasked;
            }
            set
            {
                // Same read-only and event rules as Value, except that changing IsMasked never
                // applies triggers.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetIsMasked++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // The flag is raised only by a real change, so setting false on a fresh
                        // setting does not cause the attribute to be written.
                        if(_isMasked != value) _isIsMaskedExplicitlySet = true;
                        _isMasked = value;
                        return;
                    }
                    if (_isMasked != value)
                    {
                        bool __oldValue = _isMasked;
                        _isMasked = value;
                        _isIsMaskedExplicitlySet = true;
                        VulcanOnPropertyChanged("IsMasked", __oldValue, _isMasked);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this,
                                new PropertyChangedEventArgs("IsMasked"));
                        }
                    }
                }
            }
        }
        ///<summary>
        ///Gets the value of the property corresponding to a given input.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Value")
            {
                return Value;
            }
            if (propertyName == "IsMasked")
            {
                return IsMasked;
            }
            return base.GetPropertyValue(propertyName);
        }

        ///<summary>
        /// Copies what this <see cref="IFrameworkItem"/> is from the given one. No binding info is
        /// taken into account and this item is returned to an unbound state. Calling <see cref="Bind(UnboundReferences)"/>
        /// will be necessary after a call to this method to bind any APLU properties.
        /// </summary>
        /// <param name="frameworkItem">Framework item to copy from</param>
        /// <param name="unboundReferences">Artifact binding information</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            var witem = frameworkItem as BundleStringSetting;
            if (witem != null)
            {
                Value = witem.Value;
                // A source of another type copies only base state and leaves both properties as
                // they were.
                IsMasked = witem.IsMasked;
            }
        }

        ///<summary>
        /// Merges these two <see cref="IFrameworkItem"/>'s attributes. Binding information taken
        /// from the suppled framework item. Collections are not merged.
        /// </summary>
        /// <param name="frameworkItem">Framework item to merge from</param>
        /// <param name="unboundReferences">Artifact binding information</param>
        /// <param name="mergeBoundXObjects">Whether or not to merge bound XObjects. False to prevent merging of 
        /// dependence injected items</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var witem = frameworkItem as BundleStringSetting;
            if (witem != null)
            {
                // The source value always wins, null included, and the assignment goes through the
                // setter with its events and triggers.
                Value = witem.Value;
                {
                    // The existing IsMasked attribute on this element is re-annotated to point at
                    // this node, replacing any framework item annotation it carried. Later lookups
                    // from the attribute then resolve to the merge target.
                    var self = XmlMapping.GetXObject() as XElement;
                    XName attribName = XName.Get("IsMasked");
                    if (self != null)
                    {
                        var attrib = self.Attribute(attribName);
                        if (attrib != null)
                        {
                            attrib.RemoveAnnotations(typeof(IFrameworkItem));
                            attrib.AddAnnotation(this);
                        }
                    }
                }
                // The source flag always wins, false included.
                IsMasked = witem.IsMasked;
            }
        }

        ///<summary>
        /// Emits the represented Xml for the given action.
        /// </summary>
        /// <param name="action">The action to emit xml for.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);
                if(action.PropertyName == "Value")
                {
                    Value_EmitSingletonXml();
                }
                if(action.PropertyName == "IsMasked")
                {
                    IsMasked_EmitSingletonXml();
                }
            }
        }

        ///<summary>
        /// Emits the represented Xml for the given properly name and index.
        /// If the property is a collection, index must positive to specify proper location.
        /// </summary>
        /// <param name="propertyName">Property name to emit Xml for.</param>
        /// <param name="index">The index to emit, if the property is a collection type.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);
                if(propertyName == "Value")
                {
                    Value_EmitSingletonXml();
                }
                if(propertyName == "IsMasked")
                {
                    IsMasked_EmitSingletonXml();
                }
            }
        }

        private void Value_EmitSingletonXml()
        {
            var xelement = this.XmlMapping.GetXObject() as XElement;
            if (xelement != null)
            {
                // A null Value clears the element text even when it was never explicitly set.
                if (Value == null)
                {
                    xelement.Value = String.Empty;
                    return;
                }
                // Non-null text is written only after an explicit change. Otherwise the element
                // keeps its parsed or authored text.
                if (_isValueExplicitlySet)
                {
                    xelement.SetValue(Value == null ? String.Empty : Value.ToString());
                }
            }
        }

        private void IsMasked_EmitSingletonXml()
        {
            var xelement = this.XmlMapping.GetXObject() as XElement;
            if (xelement != null)
            {
                XName attributeName = XName.Get("IsMasked");
                // Written as lowercase "true" or "false" once explicitly changed, including false,
                // which Boolean.TryParse reads back. An unchanged flag leaves the attribute as
                // authored or absent.
                if (_isIsMaskedExplicitlySet)
                {
                    xelement.SetAttributeValue(attributeName, IsMasked.ToString().ToLowerInvariant());
                }
            }
        }

        ///<summary>
        ///Initialize BundleStringSetting AstNode.
        ///</summary>
        private void InitializeAstNode()
        {
        }

        ///<summary>
        ///Return any scope boundaries as links to outer scopes.
        ///</summary>
        ///<remarks>This represents a one way sub-graph binding relationship where
        ///the current node inherits the named scopes of its upstream dependencies.
        ///This is applicable to nodes that need to make references to persisted
        ///artifacts by walking the containment hierarchy to establish the full
        ///dependency.</remarks>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>()
            {
                this.ScopeBoundary
            };
        }

        ///<summary>
        /// Create a deep copy duplicate of this <see cref="IFrameworkItem"/> without any ties.
        /// </summary>
        /// <returns><see cref="IFrameworkItem"/> duplicate</returns>
        public override IFrameworkItem Duplicate()
        {
            return Duplicate(ParentItem);
        }

        ///<summary>
        /// Create a deep copy duplicate of this <see cref="IFrameworkItem"/> without any ties.
        /// </summary>
        /// <param name="duplicateMapping">Source to duplicate, non-definition item mapping hierarchy</param>
        /// <returns><see cref="IFrameworkItem"/> duplicate</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        ///<summary>
        /// Create a deep copy duplicate of this <see cref="IFrameworkItem"/> without any ties.
        /// </summary>
        /// <param name="parentItem">Non-definition parent item mapping</param>
        /// <returns><see cref="IFrameworkItem"/> duplicate</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        ///<summary>
        /// Create a deep copy duplicate of this <see cref="IFrameworkItem"/> without any ties.
        /// </summary>
        /// <param name="parentItem">Non-definition parent item mapping</param>
        /// <param name="duplicateMapping">Source to duplicate, non-definition item mapping hierarchy</param>
        /// <returns><see cref="IFrameworkItem"/> duplicate</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        ///<summary>
        /// Deep copies all properties from this <see cref="IFrameworkItem"/> onto the target item.
        /// </summary>
        /// <param name="targetItem">Target item to duplicate data onto.</param>
        /// <param name="duplicateMapping">Source to duplicate, non-definition item mapping hierarchy</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            if (targetItem == null || !typeof(BundleStringSetting).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            var casted = (BundleStringSetting)targetItem;
            casted.Value = Value;
            // Both properties go through the setters, so the target fires events and triggers
            // where its values differ. Base state is already copied before the type check.
            casted.IsMasked = IsMasked;
        }

        ///<summary>
        /// Create a deep copy husk duplicate of this <see cref="IFrameworkItem"/> without any ties.
        /// </summary>
        /// <param name="parentItem">Non-definition parent item mapping</param>
        /// <returns><see cref="IFrameworkItem"/> duplicate</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A husk keeps only the XML names. Its Value is null and IsMasked false, neither
            // explicitly set.
            return new BundleStringSetting(parentItem)
                       {XmlMapping = {PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName}};
        }

        ///<summary>
        /// Retrieves a JSON string representation of the current <see cref="BundleStringSetting"/>.
        /// </summary>
        /// <param name="builder">The JSON string representation.</param>
        /// <param name="overrideProperties">Override stored properties with desired values.</param>
        /// <param name="includeLeadingComma">Handle leading comma.</param>
        /// <param name="includeGuid">Include guid property in output string.</param>
        /// <param name="includeScopedName">Include scoped name property in output string.</param>
        /// <param name="camelCaseNames">Property names cased in camel case.</param>
        /// <param name="includeObjectType">Output object type.</param>
        /// <param name="includeDefaultValues">Include values that have the default value.</param>
        /// <param name="includeNullValues">Include null valued properties.</param>
        /// <param name="includeEmptyCollections">Include empty collection properties.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName,
                                     bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Null is omitted unless null values are requested, and is then written as JSON null.
            // An empty string is always written, as "".
            if (Value != null || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "value" : "Value",  Value == null ? "null" : "\"" + Value.ToString().JsonEscape() + "\"");
                // Tells later writers, and the caller through the ref argument, that the next
                // property needs a leading comma.
                includeLeadingComma = true;
            }
            // False is the default and is omitted unless defaults are requested. The flag is
            // written unquoted as true or false.
            if (IsMasked || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "isMasked" : "IsMasked",  IsMasked.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
        }

        ///<summary>
        /// Retrieves a reflection instance for a given parse path.
        /// </summary>
        /// <param name="input">The XmlParsePath to reflect on.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                switch (input)
                {
                // "__self" is the element's text content, bound to Value. "IsMasked" is the
                // attribute of that name.
                case "__self":
                    return typeof (BundleStringSetting).GetProperty("Value");
                case "IsMasked":
                    return typeof (BundleStringSetting).GetProperty("IsMasked");
                }
            }
            return BundleSettingBase.GetReflectionInfoFromXmlParsePath(input);
        }

        ///<summary>
        /// Retrieves a collection of property infos which may represent 
        /// parent types for the current one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>()
            {
                typeof(BundleSettingCategory).GetProperty("Settings")
            };
        }

        ///<summary>
        ///Determines whether the specified object is structurely equal to this instance.
        ///</summary>
        ///<param name="value">The object to compare with the current object.</param>
        public override bool StructureEquals(object value)
        {
            var typed = value as BundleStringSetting;
            return typed != null && StructureEquals(typed);
        }
        
        ///<summary>
        ///Determines whether the specified BundleStringSetting is equal to this instance.
        ///</summary>
        ///<param name="value">The BundleStringSetting to compare with the current object.</param>
        private bool StructureEquals(BundleStringSetting value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }    
            if (Value != value.Value)
            {
                return false;
            }
            if (IsMasked != value.IsMasked)
            {
                return false;
            }
            return true;
        }

        ///<summary>
        ///Retrieve the friendly name used in displaying instances of this type in a user interface.
        ///</summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "BundleStringSetting";
            }
        }

        ///<summary>
        ///Retrieve the friendly name used in displaying instances of this type in a user interface.
        ///</summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }

        ///<summary>
        ///Parses an attribute of an element.
        ///</summary>
        ///<param name="attribute">The attribute containing the text content.</param>
        ///<param name="context">The context used for parsing.</param>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The string converts to an XName with no namespace, so an IsMasked attribute in a
            // namespace is handed to the base instead.
            if(attribute.Name == "IsMasked")
            {
                bool isMasked;
                // Boolean.TryParse accepts "true" or "false" in any case with surrounding white
                // space. Anything else, such as "1" or "yes", leaves IsMasked unchanged, yet the
                // attribute is still annotated as this node's and is not passed to the base.
                if (Boolean.TryParse(attribute.Value, out isMasked))
                {
                    IsMasked = isMasked;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsMasked");
                return;
            }
            base.ParseAttribute(attribute, context);
        }

        ///<summary>
        ///Parses a self-encompassing Xml element.
        ///</summary>
        ///<param name="selfElement">The element to parse.</param>
        ///<param name="context">The context used for parsing.</param>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // All direct text nodes, including CDATA sections, are joined as they are, with white
            // space kept. An element with no text gives an empty string, not null, so a parsed
            // setting never holds null.
            string strValue = string.Join(String.Empty, selfElement.Nodes().OfType<XText>().Select(i => i.Value).ToArray());
            // Assigned unconditionally through the setter, so parsing fires events and triggers
            // whenever the text differs from the current value. On a new node that includes empty
            // text, because null and "" differ.
            Value = strValue;
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
            foreach(var childElement in selfElement.Elements())
            {
                ParseChild(childElement, context);
            }
        }

        ///<summary>
        ///The default value of the property.
        ///</summary>
        public static string ValueDefaultValue
        {
            get
            {
                return null;
            }
        }

        ///<summary>
        ///The default value of the property.
        ///</summary>
        public static bool IsMaskedDefaultValue
        {
            get
            {
                return false;
            }
        }

        ///<summary>
        ///Gets the default value of the given property.
        ///</summary>
        public static new object GetDefaultValue(string propertyName)
        {
            if (propertyName == "Value")
            {
                return ValueDefaultValue;
            }
            if (propertyName == "IsMasked")
            {
                return IsMaskedDefaultValue;
            }
            return BundleSettingBase.GetDefaultValue(propertyName);
        }

        ///<summary>
        ///Gets the default value of the given property.
        ///</summary>
        public static new T GetDefaultValue<T>(string propertyName)
        {
            // For "Value" the stored default is null, which casts to any reference type but throws
            // for a non-nullable value type. For "IsMasked" T must be bool or object.
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Retrieves a CDATA bimlFragment for the respective object.
        /// </summary>
        /// <param name="builder">The output csb to produce CDATA for.</param>
        /// <param name="indentCount">Current indentation level.</param>
        /// <param name="includeDefaultNamespace">Include the base namespace for this schema with the output.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = GetSchemaLocalName();
            builder.Append(indentCount,"<{0}",elementName);
            GetBimlAttributeFragment(builder);		
            if (includeDefaultNamespace) builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");

                return;
            }
            builder.Append(">");	
            GetBimlChildFragment(builder, indentCount+1);	
            builder.AppendLine("</{0}>", elementName);
        }

        ///<summary>
        /// Retrieves a CDATA bimlFragment for the attributes of the respective object.
        /// </summary>
        /// <param name="builder">The output csb to produce CDATA for.</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Only true is written. False is the default and leaves the attribute out.
            if (IsMasked)
            {
                builder.Append(" IsMasked=\"{0}\"", IsMasked.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Retrieves a CDATA bimlFragment for the child frameworkItems attributes for the respective object.
        /// </summary>
        /// <param name="builder">The output csb to produce CDATA for.</param>
        /// <param name="indentCount">Current indentation level.</param>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            bool didOutput = true;
            // A null Value is written as empty text. The element is opened only when
            // HasAnyBimlChildNodes is true.
            builder.Append(UnencodedXml.EscapeXmlText(Value == null ? string.Empty : Value.ToString()));	
            return didOutput;
        }

        /// <summary>
        /// Detects if the node has any Biml child nodes.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()	
        {
            // A non-null Value, even an empty one, gives the element a body, so "" produces an
            // open and close tag pair. Null produces a self-closed element unless the base has
            // children.
            return (
            Value != null || 
            base.HasAnyBimlChildNodes());	
        }	
    }
}
