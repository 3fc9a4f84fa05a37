/*
 * Holds one string-valued setting node in the framework's item tree, and keeps that string in step
 * with its bound XML element and with the JSON and markup text produced from it. Every write goes
 * through the Value setter. The setter refuses writes to read-only nodes unless a global override
 * is on, records whether the value was ever explicitly changed, and raises change notifications
 * unless change events are globally disabled. Parsing fills Value from the element's direct text.
 * The emit methods push Value back into that element once the node's XML mapping is complete.
 * Duplication, copy and merge all transfer Value through the same setter.
 */
namespace Ixvatro.Flow.FlowFramework.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using Ixvatro.Utility.Online;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    
    public class StringSetting : Ixvatro.Flow.FlowFramework.Settings.SettingBase
    {
        /// <summary>
        /// Backing store for Value; starts null, which is also the reported default for the
        /// property.
        /// </summary>
        private string _value;
        
        /// <summary>
        /// Becomes true once the setter stores a value different from the previous one;
        /// Value_EmitSingletonXml writes non-null text back to XML only when this is set.
        /// </summary>
        private bool _isValueExplicitlySet;
        
        /// <summary>
        /// Incremented on every accepted set, including sets to the same value, but not on sets
        /// refused because the node is read-only.
        /// </summary>
        private int _countSetValue;
        
        
        #region Constructors 
        
        
        #region Constructors for actual items
        
        /// <summary>
        /// Value starts null and not explicitly set, so a fresh node emits no text until a
        /// different value is assigned.
        /// </summary>
        public StringSetting(IFrameworkItem parentItem) : 
                base(parentItem)
        {
            this.InitializeAstNode();
        }
        #endregion 
        #endregion 

        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Writes to a read-only node are silently ignored (no exception) unless the global
                // override flag is on.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
                {
                    this._countSetValue++;
                    // With change infrastructure disabled, the value is still stored and the
                    // explicit flag still tracked, but no property-changed events or notification
                    // target calls happen.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // String != compares contents ordinally, so assigning an equal string
                        // leaves the explicit flag as it was.
                        if (this._value != value)
                        {
                            this._isValueExplicitlySet = true;
                        }
                        this._value = value;
                        return;
                    }
                    // Notifications fire only on a real change; for example, setting "a" over "a"
                    // only bumps the counter.
                    if (this._value != value)
                    {
                        // The previous value is captured before the overwrite so the change event
                        // can report both old and new.
                        string oldValue = this._value;
                        this._value = value;
                        this._isValueExplicitlySet = true;
                        base.VulcanOnPropertyChanged("Value", oldValue, this._value);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
        }

        private void InitializeAstNode()
        {
        }
        
        /// <summary>
        /// Returns a one-element list holding this node's own ScopeBoundary.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new System.Collections.Generic.List<IScopeBoundary>() { this.ScopeBoundary };
        }
        #region Unified Duplicate Methods
        
        /// <summary>
        /// Creates a duplicate of the current AstNode under its current parent node
        /// </summary>
        /// <returns>Duplicate of the current node (no lineage or XmlMapping information updated)</returns>
        public override IFrameworkItem Duplicate()
        {
            // Every Duplicate overload funnels into the two-argument form; this one keeps the
            // current parent and starts an empty mapping.
            return this.Duplicate(this.ParentItem);
        }
        
        /// <summary>
        /// Creates a duplicate of the current AstNode under its current parent node
        /// </summary>
        /// <returns>Duplicate of the current node (no lineage or XmlMapping information updated)</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Creates a duplicate of the current AstNode under a new parent node
        /// </summary>
        /// <returns>Duplicate of the current node (no lineage or XmlMapping information updated)</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A fresh mapping dictionary means no previously duplicated items are reused for this
            // call.
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Creates a duplicate of the current AstNode under a new parent node
        /// </summary>
        /// <returns>Duplicate of the current node (no lineage or XmlMapping information updated)</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The next lines rely on this call having put an entry keyed by this node into
            // duplicateMapping; the indexer throws KeyNotFoundException if it did not.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Content is copied into the mapped target after mappings exist, so references among
            // duplicated items can resolve through the shared dictionary.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        #endregion
        
        #region Shared Duplicate Code
        
        /// <summary>
        /// Copies the contents of the current AstNode into the target node
        /// </summary>
        /// <param name="targetItem">The AstNode that will be updated, which should be of the same type as the current node.</param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target or one that is not a StringSetting (or subclass) raises
            // ArgumentException, but only after the base copy has already run.
            if ((((targetItem == null) 
                        || (typeof(@StringSetting).IsAssignableFrom(targetItem.GetType()) == false))))
            {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
            ((@StringSetting)(targetItem)).Value = this.Value;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty shell with the same XML property and element names but a null Value;
            // DuplicateInto supplies the value afterwards.
            StringSetting newItem = new StringSetting(parentItem) { XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName } };
            return newItem;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder,
            Dictionary<string, string> overrideProperties,
            ref bool includeLeadingComma,
            bool includeGuid,
            bool includeScopedName,
            bool camelCaseNames,
            bool includeObjectType,
            bool includeDefaultValues,
            bool includeNullValues,
            bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // A null Value is skipped unless includeNullValues is set, in which case it is written
            // as JSON null rather than a quoted string.
            if (this.Value != null || includeNullValues)
            {
                // Example: with includeLeadingComma true, camelCaseNames true and Value x, this
                // appends ,"value": "x"; the string passes through JsonEscape before quoting.
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "value" : "Value", this.Value == default(string) ? "null" : "\"" + this.Value.ToString().JsonEscape() + "\"");
                // Tells later writers that a property has now been emitted, so the next one needs
                // a leading comma.
                includeLeadingComma = true;
            }
        }
        #endregion 

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only the bare path "__self" maps to Value; any other path, including ones containing
            // a slash, is resolved by SettingBase. A null input throws from IndexOf.
            if (((input.IndexOf("/", System.StringComparison.Ordinal) < 0) 
                        && (input == "__self")))
            {
                return typeof(StringSetting).GetProperty("Value");
            }
            return SettingBase.GetReflectionInfoFromXmlParsePath(input);
        }
        
        #region static GetPotentialParentProperties method
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // Declares Configuration.Settings as the one property that can hold this item.
            return new System.Collections.Generic.List<System.Reflection.PropertyInfo>() {
                    typeof(Configuration).GetProperty("Settings")};
        }
        #endregion
        public override bool StructureEquals(object value)
        {
            StringSetting other = value as StringSetting;
            // Null or non-StringSetting arguments compare unequal; otherwise the typed overload
            // decides.
            return ((other != null) 
                        && (this.StructureEquals(other) == true));
        }
        
        private bool StructureEquals(StringSetting value)
        {
            if ((base.StructureEquals(value) == false))
            {
                return false;
            }
            // Ordinal content comparison, so two null values count as equal and null differs from
            // an empty string.
            if ((this.Value != value.Value))
            {
                return false;
            }
            return true;
        }
        
        #region Accessibility Properties
        
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "StringSetting";
            }
        }
        
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }
        #endregion

        #region Parsing Code

        /// <summary>
        /// Reads the text content of the 'Self' node into the Value property and parses its child elements
        /// </summary>
        /// <param name="selfElement">The 'Self' node containing AST markup and serialized XML data</param>
        /// <param name="context">Tracking object containing 'faults' (fatal problems) and 'warnings' (non-fatal concerns) produced while parsing the XML</param>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // Joins only the element's direct text nodes (CDATA included, since it derives from
            // XText); text inside child elements is left out. For example, ab<Child/>cd yields
            // "abcd".
            string firstString = string.Join(string.Empty, Enumerable.ToArray(Enumerable.Select(Enumerable.OfType<XText>(selfElement.Nodes()), i => i.Value)));
            if (firstString != null)
            {
                // Assigning through the setter marks the value as explicitly set whenever it
                // differs from the current one.
                this.Value = firstString;
            }

            // Annotates the XML element with this node and the property name "Value" so the
            // element can be traced back to what it feeds.
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
            // Child elements are handed to ParseChild after the text has been taken, so they do
            // not add to Value.
            foreach (XElement childElement in selfElement.Elements())
            {
                this.ParseChild(childElement, context);
            }
        }
        #endregion
        #region Accessors
        
        #region Value Default Value accessors
        
        public static string ValueDefaultValue
        {
            get
            {
                return default(string);
            }
        }
        
        /// <summary>
        /// Hides the base static; only "Value" is answered here, and every other name goes to
        /// SettingBase.
        /// </summary>
        new public static object GetDefaultValue(string propertyName)
        {
            if ((propertyName == "Value"))
            {
                return ValueDefaultValue;
            }
            return SettingBase.GetDefaultValue(propertyName);
        }
        
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // For "Value" this unboxes null, so T must be a reference or nullable type; a
            // non-nullable value type throws.
            return ((T)(GetDefaultValue(propertyName)));
        }
        #endregion

        #region Get Property Value method

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact, case-sensitive name match; other names go to the base lookup.
            if ((propertyName == "Value"))
            {
                return this.Value;
            }
            return base.GetPropertyValue(propertyName);
        }
        #endregion

        #region Emit Xml methods

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Nothing is emitted until the XML mapping is complete; the base emits its own
            // properties first, then Value's text if the action targets Value.
            if (this.XmlMapping.IsMappingComplete == true)
            {
                base.EmitXmlForAction(action);
                if (action.PropertyName == "Value")
                {
                    this.Value_EmitSingletonXml();
                }
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Same gating as EmitXmlForAction, keyed on a property name instead of an action; the
            // index is only passed to the base.
            if (this.XmlMapping.IsMappingComplete == true)
            {
                base.EmitXmlForProperty(propertyName, index);
                if (propertyName == "Value")
                {
                    this.Value_EmitSingletonXml();
                }
            }
        }

        private void Value_EmitSingletonXml()
        {
            // Does nothing if the mapped XObject is not an element.
            XElement selfElement = this.XmlMapping.GetXObject() as XElement;
            if (selfElement != null)
            {
                #region Actual setter for Value property

                if (this.Value == default(string))
                {
                    // A null Value clears the element; assigning XElement.Value replaces all
                    // existing child nodes with the empty text.
                    selfElement.Value = string.Empty;
                    return;
                }
                // A non-null value is written only if it was explicitly changed; SetValue likewise
                // replaces the element's whole content.
                if (this._isValueExplicitlySet == true)
                {
                    selfElement.SetValue(this.Value == null ? string.Empty : this.Value.ToString());
                }
                #endregion
            }
        }
        #endregion

        #region Copy From methods

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // The base state is copied first; Value is taken only when the source is a
            // StringSetting, and it goes through the setter, so read-only nodes keep their old
            // value.
            base.CopyFrom(frameworkItem, unboundReferences);
            StringSetting sourceObject = frameworkItem as StringSetting;
            if (sourceObject != null)
            {
                this.Value = sourceObject.Value;
            }
        }
        #endregion

        #region Merge From methods

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Like CopyFrom, the base merge runs first and Value is overwritten from a
            // StringSetting source; other source types leave Value untouched.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            StringSetting sourceObject = frameworkItem as StringSetting;
            if (sourceObject != null)
            {
                this.Value = sourceObject.Value;
            }
        }
        #endregion
        #endregion
        #region Biml Methods
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Opens the element with its schema-local name and attributes, adding the default
            // namespace declaration only when asked.
            string localName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", localName);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }
            // Without any child content the element self-closes; for example, a null Value with no
            // base children gives <Name ... />.
            if ((this.HasAnyBimlChildNodes() == false))
            {
                builder.AppendLine(" />");
                return;
            }
            builder.Append(">");
            // Children are indented one level deeper, and the closing tag follows the text
            // directly on the same line.
            this.GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine("</{0}>", localName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            // Reports child content unconditionally; a null Value appends an empty string.
            bool hasChildNodes = true;
            {
                // The text is XML-escaped so characters such as < and & in Value cannot break the
                // produced markup.
                builder.Append(UnencodedXml.EscapeXmlText(this.Value == default(string) ? string.Empty : this.Value.ToString()));
            }
            return hasChildNodes;
        }
        
        protected override bool HasAnyBimlChildNodes()
        {
            // A non-null Value, even an empty string, counts as child content, so an empty string
            // produces an open and close tag pair rather than a self-closing tag.
            return (this.Value != default(string)) 
                    || base.HasAnyBimlChildNodes();
        }
        #endregion
    }
}
