#nullable disable
namespace Ixvatro.Flow.FlowFramework.Bundles
{
    using System.Text;
    using Ixvatro.Flow.FlowFramework.Markup;
    using System;
    using Ixvatro.Flow.FlowFramework.Bundles;
    using System.ComponentModel;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Utility.Online;
    using Ixvatro.Utility.Xml;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    
    
    public partial class BundleSettingPermittedValue : BundleItem
    {
        
        string _value;
        /// <summary>
        /// Makes the first assignment raise change notification even when it equals the current
        /// value, for example null assigned over the initial null.
        /// </summary>
        bool __isNotFirstSet__value;
        
        /// <summary>
        /// Counts every assignment made while the item is writable, including assignments of null
        /// or of an unchanged value. Validate reads this count rather than the value, so Value =
        /// null still counts as supplied.
        /// </summary>
        int _countSetValue;
        
        // =============================================================================
        
        /// <summary>
        /// Constructor that is called when creating the BundleSettingPermittedValue object.  This must be called
        /// from all BundleSettingPermittedValue constructors.
        /// </summary>    
        public BundleSettingPermittedValue(IFrameworkItem parentItem) : 
                base(parentItem)
        {
            this.InitializeAstNode();
        }
        
        // =============================================================================
        
        /// <summary>
        /// Gets or sets the Value of the BundleSettingPermittedValue.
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
                // When the item is read-only and no global override is on, the assignment is
                // dropped without any error and does not count toward validation.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (base.IsAstNodeReadOnly == false))
                {
                    _countSetValue++;
                    
                    // While the change infrastructure is disabled, the value and the set count
                    // still change, but no event fires and the first-set flag stays false. A later
                    // equal assignment will therefore still notify once.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _value = value;
                        return ;
                    }
                    
                    if ((_value != value) || (__isNotFirstSet__value == false))
                    {
                        __isNotFirstSet__value = true;
                        // The previous value is captured before the overwrite so listeners receive
                        // both the old and the new value.
                        string oldValue = _value;
                        _value = value;
                        this.VulcanOnPropertyChanged("Value", oldValue, _value);
                        if ((PropertyChangeNotificationTarget != null))
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Dynamically retrieves the value of the property specified.
        /// </summary>
        /// <param name="propertyName">Property identifier to retrieve.</param>
        /// <returns>Value of the property specified.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if ((propertyName == "Value"))
            {
                return this.Value;
            }
            
            else
            {
                return base.GetPropertyValue(propertyName);
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Copies the property values from another object of the same type. This is called as part of the inherit/override process.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            // A source of any other type copies only the base properties and leaves Value as it
            // is.
            BundleSettingPermittedValue rhsTyped = (frameworkItem as BundleSettingPermittedValue);
            if ((rhsTyped != null))
            {
                this.Value = rhsTyped.Value;
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Merges the property values from another object of the same type. This is called as part of the inherit/override process.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            BundleSettingPermittedValue rhsTyped = (frameworkItem as BundleSettingPermittedValue);
            if ((rhsTyped != null))
            {
                // When the item has no backing element, there is no attribute to claim, but the
                // value is still merged.
                XElement xObj = (this.XmlMapping.GetXObject() as XElement);
                XName nameObj = XName.Get("Value");
                if ((xObj != null))
                {
                    XAttribute attrObj = xObj.Attribute(nameObj);
                    
                    // Because this attribute needs to become maintainedBy this object, we need to severe any ties that it had
                    // to any previous objects.
                    
                    if ((attrObj != null))
                    {
                        // The attribute is re-annotated before Value is assigned, so that it maps
                        // back to this item only. Removing every IFrameworkItem annotation drops
                        // links to any item it was merged from.
                        attrObj.RemoveAnnotations(typeof(IFrameworkItem));
                        attrObj.AddAnnotation(this);
                    }
                }
                // This assignment also increments the set count, so a merged item passes the
                // required-value check even when the source value is null.
                this.Value = rhsTyped.Value;
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Emit the XML for the AstEnginePropertyAction provided.
        /// </summary>
        /// <param name="action">Action definition specifying what needs to be emitted and how.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Emission happens only after the XML mapping is complete. Before that point, the
            // request is ignored entirely, including the base class work.
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);
                if ((action.PropertyName == "Value"))
                {
                    this.Value_EmitSingletonXml();
                }
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Dynamically emits the XML for specified property and index.
        /// </summary>
        /// <param name="propertyName">Property name whose xml to be emitted.</param>
        /// <param name="index">Index of property.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);
                if ((propertyName == "Value"))
                {
                    this.Value_EmitSingletonXml();
                }
            }
        }
        
        // =============================================================================
        
        private void Value_EmitSingletonXml()
        {
            XElement xObj = (this.XmlMapping.GetXObject() as XElement);
            if ((xObj != null))
            {
                // A null value removes the attribute instead of writing an empty one. An empty
                // string is written as Value="".
                if ((this.Value == null))
                {
                    XAttribute attr = xObj.Attribute(XName.Get("Value"));
                    if ((attr != null))
                    {
                        attr.Remove();
                    }
                }
                
                else
                {
                    XName newName = XName.Get("Value");
                    xObj.SetAttributeValue(newName, ((this.Value == null) ? string.Empty : this.Value.ToString()));
                }
            }
        }
        
        // =============================================================================
        
        private void InitializeAstNode()
        {
        }
        
        // =============================================================================
        
        /// <summary>
        /// Validates the object's data and reports an error through the specified ValidationReporter object.
        /// </summary>
        /// <param name="validationReporter">Object where validation errors are reported using the Report method.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // A count of zero means Value was never parsed, copied, merged or assigned. An
            // explicit null is not reported here.
            if ((this._countSetValue < 1))
            {
                validationReporter.Report(((IFrameworkItem)(this)), "Value", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified, ("Required property \'Value\' was not supplied for \'" + (this.ItemLabel + "\'.")), "Supply a value for \'Value\'.");
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Returns the Schema Local Name for the XML document.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            // Items held in the PermittedValues collection are written as PermittedValue elements.
            // In every other position, the base name is used.
            if ((this.XmlMapping.PropertyName == "PermittedValues"))
            {
                return "PermittedValue";
            }
            return base.GetSchemaLocalName();
        }
        
        // =============================================================================
        
        /// <summary>
        /// Returns all scope boundaries that should be checked when resolving binding paths
        /// Seldom needs to be overridden except by scope boundaries
        /// </summary>
        /// <returns>The scope boundaries to check</returns>
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Binding paths are resolved only against this item's own scope boundary.
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }
        
        // =============================================================================
        
        /// <summary>
        /// Constructs a deep copy of the item that can be embedded into a different context
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            return Duplicate(this.ParentItem);
        }
        
        // =============================================================================
        
        /// <summary>
        /// Constructs a deep copy of the item that can be embedded into a different context
        /// </summary>
        /// <returns>The duplicated copy of the item</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(this.ParentItem, duplicateMapping);
        }
        
        // =============================================================================
        
        /// <summary>
        /// Constructs a deep copy of the item related to the parent node that can be embedded into a different context
        /// </summary>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        
        // =============================================================================
        
        /// <summary>
        /// Constructs a deep copy of the item related to the parent node that can be embedded into a different context
        /// </summary>
        /// <returns>The duplicated copy of the item</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // This call must leave an entry for this item in duplicateMapping. The dictionary
            // indexer below throws if the entry is missing.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // The target comes from the mapping and is not newly built, so items already in the
            // mapping are reused and are not duplicated twice.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        
        // =============================================================================
        
        /// <summary>
        /// Constructs a deep copy of the item that can be embedded into a different context
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base properties are copied before the type check, so a target of the wrong type has
            // already been partly written when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            // Verify that target item is of proper type and cast it to the appropriate type.
            if (((targetItem == null) || (typeof(BundleSettingPermittedValue).IsAssignableFrom(targetItem.GetType()) == false)))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            ((BundleSettingPermittedValue)(targetItem)).Value = this.Value;
        }
        
        // =============================================================================
        
        /// <summary>
        /// Used to create a copy of this FrameworkItem.  The copy will initialized with all the necessary types and defaults
        /// but will not have any of the property values set (object is an empty husk).
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The mapping names are copied so that the husk resolves to the same schema element
            // name in GetSchemaLocalName.
            return new BundleSettingPermittedValue(parentItem) { XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName } };
        }
        
        // =============================================================================
        
        /// <summary>
        /// Gets the json represenation for the object
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Example: with camelCaseNames on, the leading-comma flag set and Value "x", this
            // appends ,"value": "x". A null value is skipped unless includeNullValues is true, in
            // which case it is written as the literal null.
            if (((this.Value != null) || includeNullValues))
            {
                builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma ? "," : string.Empty), (camelCaseNames ? "value" : "Value"), ((this.Value == null) ? "null" : ("\"" + Ixvatro.Utility.Online.JsonExtensions.JsonEscape(this.Value.ToString()) + "\"")));
                
                // The flag is passed by reference and shared across properties. Once this property
                // is written, the next one starts with a comma.
                includeLeadingComma = true;
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Gets the Reflection information for this class from an XPath to the node.
        /// </summary>
        /// <returns>Returns an ICustomAttributeProvider that corresponds to the XPath.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only the bare name "Value" resolves here. Any path that contains a slash is passed
            // on to the base class. The input must not be null.
            if (((input.IndexOf("/", StringComparison.Ordinal) < 0) && (input == "Value")))
            {
                // Deal with child/property/self case
                return typeof(BundleSettingPermittedValue).GetProperty("Value");
            }
            else
            {
                // Pass through processing to parent.
                return BundleItem.GetReflectionInfoFromXmlParsePath(input);
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Pregenerated list of allowable parent PropertyInfo instances.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // BundleSettingBase.PermittedValues is the only parent property this item can be
            // placed under.
            return new List<PropertyInfo>() { typeof(BundleSettingBase).GetProperty("PermittedValues") };
        }
        
        // =============================================================================
        
        public override bool StructureEquals(object value)
        {
            BundleSettingPermittedValue objTyped = (value as BundleSettingPermittedValue);
            // An object of any other type, or null, is never structurally equal.
            return ((objTyped != null) 
                        && this.StructureEquals(objTyped));
        }
        
        // =============================================================================
        
        private bool StructureEquals(BundleSettingPermittedValue value)
        {
            if ((base.StructureEquals(value) == false))
            {
                return false;
            }
            // This is an ordinal string comparison, and two null values compare as equal.
            if ((this.Value != value.Value))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Property that gets the friendly name of this node.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "BundleSettingPermittedValue";
            }
        }
        
        /// <summary>
        /// Property that gets the friendly name of this node.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName
        {
            get
            {
                return BundleSettingPermittedValue.FriendlyTypeNameStatic;
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Parses the XML to parse and initialize the object.
        /// </summary>
        /// <param name="attribute">Root of XObject to be parsed.</param>
        /// <param name="context">Contextual information that should be passed through as the document is processed.</param>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if ((attribute.Name == "Value"))
            {
                // Parsing goes through the setter, so a present attribute, even an empty one,
                // counts as supplied and raises change notification.
                this.Value = attribute.Value;
                // These annotations tie the attribute to this item and to the Value property,
                // which lets the attribute be traced back to its owner. MergeFrom later swaps the
                // item annotation.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Value");
                return ;
            }
            
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Gets the static (no instance required) default value for the Value property.
        /// </summary>
        public static string ValueDefaultValue
        {
            get
            {
                return null;
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Gets the static (no instance required) default value for a property specified by name.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            if ((propertyName == "Value"))
            {
                return BundleSettingPermittedValue.ValueDefaultValue;
            }
            else
            {
                return BundleItem.GetDefaultValue(propertyName);
            }
        }
        
        // =============================================================================
        
        /// <summary>
        /// Typed method to return the default value for a property as specified by name
        /// </summary>
        public static T GetDefaultValue<T>(string propertyName)
        {
            // For Value, the result is null, so the cast only succeeds when T is a reference or
            // nullable type.
            return ((T)(BundleSettingPermittedValue.GetDefaultValue(propertyName)));
        }
        
        // =============================================================================
        
        /// <summary>
        /// Serializes the XObject to an XML fragment that can be embedded into other XML structures.
        /// </summary>
        /// <returns>Returns XML string.</returns>
        /// <param name="builder">XML builder to append data to.</param>
        /// <param name="indentCount">Number of indents to prefix before each line of output.</param>
        /// <param name="includeDefaultNamespace">Indicates whether to include the default application namespace in BIML output.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string rootName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", rootName);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }
            // With no child nodes, the element is self-closed. Otherwise, the children are
            // indented one level deeper and a closing tag is added.
            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
                this.GetBimlChildFragment(builder, (indentCount + 1));
                builder.AppendLine(indentCount, "</{0}>", rootName);
            }
        }
        
        // =============================================================================
        
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Unlike the XML emitted above, this fragment always includes the attribute. For
            // example, a null value is written as Value="".
            builder.Append(" Value=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(((this.Value == null) ? string.Empty : this.Value.ToString())));
        }
    }
}
