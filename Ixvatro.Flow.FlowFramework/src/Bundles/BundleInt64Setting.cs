using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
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
using Ixvatro.Utility.Xml;
namespace Ixvatro.Flow.FlowFramework.Bundles
{
    ///<summary>
    ///Bundle framework node containing a long value.
    ///</summary>
    #pragma warning disable 108, 114, 618
    public class BundleInt64Setting: BundleSettingBase
    {
        long _value;
        /// <summary>
        /// Set only by a setter call that changes the value. Markup text is rewritten only while
        /// this is true.
        /// </summary>
        bool _isValueExplicitlySet;
        int _countSetValue = 0;
        ///<summary>
        ///Bundle framework node containing a long value.
        ///</summary>
        public BundleInt64Setting(IFrameworkItem parentItem): 
                base(parentItem)
        {
            InitializeAstNode();
        }
        ///<summary>
        ///Event handler, triggered when Value changes. 
        ///</summary>
        private void UserOnValueChanged(long oldValue, long value)
        {
            // BEGIN USER CODE
            foreach (BundleSettingTrigger trigger in Triggers)
            {
                // Triggers are matched on text: a trigger fires only when its Value is exactly the
                // number's current-culture ToString. For 42, a trigger of "42" matches but "042"
                // or "+42" never does. Markup output, by contrast, uses the invariant culture.
                if (trigger.Value == value.ToString())
                {
                    trigger.Apply();
                }
            }
            // END USER CODE
        }
        /// <summary>
        /// Sets the value of this setting. Base handling runs first. A long or an int (as a saved
        /// settings file gives a number that fits one) is used directly and a string goes through
        /// long.TryParse with the invariant culture. Any other type, or an unparsable string,
        /// leaves Value unchanged.
        /// </summary>
        public override void SetValue(object value)
        {
            base.SetValue(value);
            if (value is long || value is int)
            {
                Value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                return;
            }

            if (value is string str && long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed))
                Value = parsed;
        }

        /// <summary>
        /// Gets the value of this setting.
        /// </summary>
        public override object GetValue()
        {
            return Value;
        }

        public override string GetJsonValue()
        {
            // Invariant-culture digits, a valid JSON number.
            return Value.ToString(CultureInfo.InvariantCulture);
        }
        ///<summary>
        ///The primitive value this bundle setting represents.
        ///</summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public long Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Writes to a read-only node are dropped without an exception unless the global
                // override is on. A dropped write does not move the counter either.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // Counts every accepted assignment, including ones that leave the value
                    // unchanged and ones made while events are disabled.
                    _countSetValue++;
                    // With change events globally disabled, the value is stored and the flag
                    // updated, but no listener is told and no trigger is applied.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // The flag is raised only by a real change, so assigning 0 to a fresh
                        // setting leaves it unset and the element text is not rewritten later.
                        if(_value != value) _isValueExplicitlySet = true;
                        _value = value;
                        return;
                    }
                    // Assigning the current value does nothing beyond the counter: no events and
                    // no triggers.
                    if (_value != value)
                    {
                        long __oldValue = _value;
                        _value = value;
                        // The field and the flag are both updated before any notification goes
                        // out, so listeners see the new state, including the flag the markup
                        // writer checks.
                        _isValueExplicitlySet = true;
                        VulcanOnPropertyChanged("Value", __oldValue, _value);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this,
                                new PropertyChangedEventArgs("Value"));
                        }
                        // Triggers run last, and only after a real change.
                        UserOnValueChanged(__oldValue, _value);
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
            var sourceSetting = frameworkItem as BundleInt64Setting;
            if (sourceSetting != null)
            {
                // Assigning through the setter subjects the copy to the read-only check, and it
                // fires events and triggers when the value differs. A source of another type
                // copies only base state and leaves Value as it was.
                Value = sourceSetting.Value;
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
            var sourceSetting = frameworkItem as BundleInt64Setting;
            if (sourceSetting != null)
            {
                // The source value always wins, a source value of 0 included, and it also goes
                // through the setter with its events and triggers.
                Value = sourceSetting.Value;
            }
        }

        ///<summary>
        /// Emits the represented Xml for the given action.
        /// </summary>
        /// <param name="action">The action to emit xml for.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Nothing is written, base properties included, until the XML mapping is complete.
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);
                if(action.PropertyName == "Value")
                {
                    Value_EmitSingletonXml();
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
            }
        }

        private void Value_EmitSingletonXml()
        {
            var xelement = this.XmlMapping.GetXObject() as XElement;
            if (xelement != null)
            {
                // A value that was never explicitly changed leaves the element text as parsed or
                // authored. The invariant culture keeps the written text independent of the
                // machine's culture.
                if (_isValueExplicitlySet)
                {
                xelement.SetValue(Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }


        ///<summary>
        ///Initialize BundleInt64Setting AstNode.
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
            // The lookup relies on the symbol table having added an entry for this item. Without
            // one, the dictionary throws KeyNotFoundException.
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
            // Subclasses are accepted as targets. Because the base copy runs first, a null or
            // unrelated target is rejected only after base state has been written to it.
            if (targetItem == null || !typeof(BundleInt64Setting).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            var casted = (BundleInt64Setting)targetItem;
            casted.Value = Value;
        }

        ///<summary>
        /// Create a deep copy husk duplicate of this <see cref="IFrameworkItem"/> without any ties.
        /// </summary>
        /// <param name="parentItem">Non-definition parent item mapping</param>
        /// <returns><see cref="IFrameworkItem"/> duplicate</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A husk keeps only the XML property and element names. Its Value is 0 and not
            // explicitly set, so it writes no element text until assigned.
            return new BundleInt64Setting(parentItem)
                       {XmlMapping = {PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName}};
        }

        ///<summary>
        /// Retrieves a JSON string representation of the current <see cref="BundleInt64Setting"/>.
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
            // Zero counts as the default and is omitted unless defaults are requested. The number
            // is written unquoted: 42 with camel case gives "value": 42, preceded by a comma when
            // an earlier property was written.
            if (Value != 0 || includeDefaultValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "value" : "Value",  Value.ToString( CultureInfo.InvariantCulture));
                // Tells later writers, and the caller through the ref argument, that the next
                // property needs a leading comma.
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
            // Only a single-segment path can name this class's own property. Any path containing a
            // slash goes straight to the base lookup.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                switch (input)
                {
                // "__self" stands for the element's own text content, which is bound to Value.
                case "__self":
                    return typeof (BundleInt64Setting).GetProperty("Value");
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
            var typed = value as BundleInt64Setting;
            return typed != null && StructureEquals(typed);
        }
        
        ///<summary>
        ///Determines whether the specified BundleInt64Setting is equal to this instance.
        ///</summary>
        ///<param name="value">The BundleInt64Setting to compare with the current object.</param>
        private bool StructureEquals(BundleInt64Setting value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }    
            if (Value != value.Value)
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
                return "BundleInt64Setting";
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
        ///Parses a self-encompassing Xml element.
        ///</summary>
        ///<param name="selfElement">The element to parse.</param>
        ///<param name="context">The context used for parsing.</param>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            long typedValue;
            // All direct text nodes, including CDATA sections, are joined before parsing, so text
            // split around child elements is read as one number: "12" and "34" give 1234. Empty
            // text, text that is not an integer, and numbers outside the long range all fail to
            // parse. In that case Value is left unchanged, which is 0 on a fresh node, and no
            // error is reported. long.TryParse uses the current culture and allows leading and
            // trailing white space.
            if(long.TryParse(string.Join(String.Empty, selfElement.Nodes().OfType<XText>().Select(i => i.Value).ToArray()), out typedValue))
            {
                Value = typedValue;  
            }
            // The annotations tie the element back to this node and name the property its text
            // belongs to.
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
        public static long ValueDefaultValue
        {
            get
            {
                return default(long);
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
            return BundleSettingBase.GetDefaultValue(propertyName);
        }

        ///<summary>
        ///Gets the default value of the given property.
        ///</summary>
        public static new T GetDefaultValue<T>(string propertyName)
        {
            // The stored default is a boxed long, so for "Value" T must be long or object. Any
            // other T, even int, throws InvalidCastException.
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
            // The element is self-closed only when there are no child nodes. Otherwise the value
            // is written as its text content.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");

                return;
            }
            builder.Append(">");	
            GetBimlChildFragment(builder, indentCount+1);	
            builder.AppendLine("</{0}>", elementName);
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
            // Once called, this always writes the value, 0 included, as invariant-culture text
            // escaped for XML.
            builder.Append(UnencodedXml.EscapeXmlText(Value.ToString(CultureInfo.InvariantCulture)));	
            return didOutput;
        }
    }
}
