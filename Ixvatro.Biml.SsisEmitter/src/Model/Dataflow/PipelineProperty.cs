/*
 * Models one named property entry of a data-flow pipeline component and moves it between Biml XML
 * and this object model. ParseAttribute and ParseSelf fill the typed properties from an XML
 * element, and GetBimlFragment writes them back out, leaving out attributes whose values match the
 * per-instance DefaultValues table that the constructors fill. Every setter goes through the same
 * read-only check and change-notification path, and counts how often it ran. Validate relies on
 * the DataType count. GetPropertyValue, GetDefaultValue and GetReflectionInfoFromXmlParsePath map
 * the same names to these properties, and the Duplicate overloads copy items through a shared
 * source-to-copy mapping.
 */
namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using Ixvatro.Biml.SsisEmitter;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Misc;
    using Ixvatro.Utility.Xml;
    
    
    #region Class PipelineProperty
    
    public partial class PipelineProperty : NamedItem
    {
        
        #region Constructors
        
        /// <summary>
        /// Fills the Biml default table only when the context targets SSIS 2008 or later. For an
        /// earlier version DefaultValues keeps whatever the base constructor left in it, so
        /// GetBimlAttributeFragment finds no "State", "IsArray" and similar keys and writes those
        /// attributes unconditionally.
        /// </summary>
        public PipelineProperty(IFrameworkItem parentItem, Context context) : 
                base(parentItem, context)
        {
            this.InitializeAstNode();
            if ((context.SsisVersion >= Languages.Biml.Platform.SsisVersion.Ssis2008))
            {
                this.PopulateDefaultValues(Languages.Biml.Platform.SsisVersion.Ssis2008);
            }
        }
        
        /// <summary>
        /// Unlike the context constructor, this one always records the SSIS 2008 defaults, since no
        /// version is available to test. DuplicateHusk builds its copies through it, so a husk has
        /// these defaults whatever version its source was created for.
        /// </summary>
        public PipelineProperty(IFrameworkItem parentItem) : 
                base(parentItem)
        {
            this.InitializeAstNode();
            this.PopulateDefaultValues(Languages.Biml.Platform.SsisVersion.Ssis2008);
        }
        
        /// <summary>
        /// Records the per-instance default text for each optional attribute, keyed by property
        /// name. GetBimlAttributeFragment looks these keys up by the same names to decide which
        /// attributes it may omit, so a key renamed here must be renamed there too.
        /// </summary>
        private void PopulateDefaultValues(Languages.Biml.Platform.SsisVersion ssisVersion)
        {
            this.DefaultValues.Add("State", "default");
            // The boolean defaults go through ConvertValue with the target version, so the stored
            // text can vary by version. GetBimlAttributeFragment compares that text against the
            // property's ToString result.
            this.DefaultValues.Add("IsArray", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(false, ssisVersion));
            this.DefaultValues.Add("TypeConverter", string.Empty);
            this.DefaultValues.Add("UITypeEditor", string.Empty);
            this.DefaultValues.Add("ContainsId", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(false, ssisVersion));
            this.DefaultValues.Add("ExpressionType", "None");
        }
        
        #endregion
        
        #region Attribute Properties
        
        /// <summary>
        /// Backing field for the only property Validate requires. It starts null, and its setter
        /// differs from the others by always notifying on the first assignment.
        /// </summary>
        private string _dataType;
        /// <summary>
        /// Becomes true after the first notifying assignment. Until then the setter raises change
        /// events even when the new value equals the current one, so an initial assignment of null
        /// to a fresh item still notifies.
        /// </summary>
        private bool __isNotFirstSet__dataType;
        /// <summary>
        /// Path: PipelineProperty.dataType
        /// </summary>
        [AstXNameBindingAttribute("dataType", PropertyRole.BindingXNameAttributeValue, SchemaType.String, false)]
        public string DataType
        {
            get
            {
                return this._dataType;
            }
            set
            {
                // Writes are ignored silently, with no exception, when the item is read-only,
                // unless the global override flag is on. The set counter below also stays
                // unchanged in that case.
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    // Counts every accepted assignment, including ones that store an equal value.
                    // Validate tests this count, not the stored value, so assigning null still
                    // counts as supplying DataType.
                    this._countSetDataType = (this._countSetDataType + 1);
                    // When the global switch disables change infrastructure, the value is stored
                    // with no VulcanOnPropertyChanged call and no notification-target call.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._dataType = value;
                    }
                    else
                    {
                        // Notifies when the value changes, or on the very first assignment even if
                        // unchanged. Both the framework change hook and any registered
                        // notification target receive the property name "DataType".
                        if (((this._dataType != value) 
                                    || (this.__isNotFirstSet__dataType != true)))
                        {
                            this.__isNotFirstSet__dataType = true;
                            string oldValue = this._dataType;
                            this._dataType = value;
                            this.VulcanOnPropertyChanged("DataType", oldValue, this._dataType);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DataType"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        /// <summary>
        /// Number of accepted DataType assignments. Validate reports an error while it is still
        /// zero.
        /// </summary>
        private int _countSetDataType = 0;

        private string _state;
        /// <summary>
        /// Marks that a setter stored a value different from the current one. It is set in both the
        /// notifying and the non-notifying branch, but not when an equal value is assigned.
        /// </summary>
        private bool _isStateExplicitlySet = false;
        /// <summary>
        /// Path: PipelineProperty.state
        /// </summary>
        [AstXNameBindingAttribute("state", PropertyRole.BindingXNameAttributeValue, SchemaType.String, false)]
        public string State
        {
            get
            {
                return this._state;
            }
            set
            {
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    // Counts each accepted assignment, whether or not the value changes, in the
                    // same way as the DataType counter.
                    this._countSetState = (this._countSetState + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // In the non-notifying branch the explicit-set flag changes only when the
                        // value actually changes, but the value is stored in every case.
                        if ((this._state != value))
                        {
                            this._isStateExplicitlySet = true;
                        }
                        
                        this._state = value;
                    }
                    else
                    {
                        // Unlike DataType, State has no first-set exception. Assigning the current
                        // value, including null to a fresh item, raises no change event.
                        if ((this._state != value))
                        {
                            string oldValue = this._state;
                            this._state = value;
                            this._isStateExplicitlySet = true;
                            this.VulcanOnPropertyChanged("State", oldValue, this._state);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("State"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        private int _countSetState = 0;

        /// <summary>
        /// Starts false. PopulateDefaultValues records the matching default text under "IsArray"
        /// for output decisions.
        /// </summary>
        private bool _isArray = false;
        private bool _isIsArrayExplicitlySet = false;
        /// <summary>
        /// Path: PipelineProperty.isArray
        /// </summary>
        [AstXNameBindingAttribute("isArray", PropertyRole.BindingXNameAttributeValue, SchemaType.String, false)]
        public bool IsArray
        {
            get
            {
                return this._isArray;
            }
            set
            {
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    // The setter follows the same gate, count and notify-on-change sequence as
                    // State, with a bool old value passed to the change hook.
                    this._countSetIsArray = (this._countSetIsArray + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._isArray != value))
                        {
                            this._isIsArrayExplicitlySet = true;
                        }
                        
                        this._isArray = value;
                    }
                    else
                    {
                        if ((this._isArray != value))
                        {
                            bool oldValue = this._isArray;
                            this._isArray = value;
                            this._isIsArrayExplicitlySet = true;
                            this.VulcanOnPropertyChanged("IsArray", oldValue, this._isArray);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsArray"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        private int _countSetIsArray = 0;

        /// <summary>
        /// Its recorded Biml default is an empty string, while the static TypeConverterDefaultValue
        /// reports null. The two defaults are read by different callers.
        /// </summary>
        private string _typeConverter;
        private bool _isTypeConverterExplicitlySet = false;
        /// <summary>
        /// Path: PipelineProperty.typeConverter
        /// </summary>
        [AstXNameBindingAttribute("typeConverter", PropertyRole.BindingXNameAttributeValue, SchemaType.String, false)]
        public string TypeConverter
        {
            get
            {
                return this._typeConverter;
            }
            set
            {
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetTypeConverter = (this._countSetTypeConverter + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._typeConverter != value))
                        {
                            this._isTypeConverterExplicitlySet = true;
                        }
                        
                        this._typeConverter = value;
                    }
                    else
                    {
                        if ((this._typeConverter != value))
                        {
                            string oldValue = this._typeConverter;
                            this._typeConverter = value;
                            this._isTypeConverterExplicitlySet = true;
                            this.VulcanOnPropertyChanged("TypeConverter", oldValue, this._typeConverter);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TypeConverter"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        private int _countSetTypeConverter = 0;

        /// <summary>
        /// Maps to the XML attribute "UITypeEditor", whose capitalisation differs from the other
        /// attribute names. ParseAttribute and GetBimlAttributeFragment use the same spelling.
        /// </summary>
        private string _uITypeEditor;
        private bool _isUITypeEditorExplicitlySet = false;
        /// <summary>
        /// Path: PipelineProperty.UITypeEditor
        /// </summary>
        [AstXNameBindingAttribute("UITypeEditor", PropertyRole.BindingXNameAttributeValue, SchemaType.String, false)]
        public string UITypeEditor
        {
            get
            {
                return this._uITypeEditor;
            }
            set
            {
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetUITypeEditor = (this._countSetUITypeEditor + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._uITypeEditor != value))
                        {
                            this._isUITypeEditorExplicitlySet = true;
                        }
                        
                        this._uITypeEditor = value;
                    }
                    else
                    {
                        if ((this._uITypeEditor != value))
                        {
                            string oldValue = this._uITypeEditor;
                            this._uITypeEditor = value;
                            this._isUITypeEditorExplicitlySet = true;
                            this.VulcanOnPropertyChanged("UITypeEditor", oldValue, this._uITypeEditor);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UITypeEditor"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        private int _countSetUITypeEditor = 0;

        /// <summary>
        /// Bound to the XML attribute "containsID", with "ID" capitalised, while the property and
        /// default key use "ContainsId". The parse, reflection and output code each translate
        /// between the two spellings.
        /// </summary>
        private bool _containsId = false;
        private bool _isContainsIdExplicitlySet = false;
        /// <summary>
        /// Path: PipelineProperty.containsID
        /// </summary>
        [AstXNameBindingAttribute("containsID", PropertyRole.BindingXNameAttributeValue, SchemaType.String, false)]
        public bool ContainsId
        {
            get
            {
                return this._containsId;
            }
            set
            {
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetContainsId = (this._countSetContainsId + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._containsId != value))
                        {
                            this._isContainsIdExplicitlySet = true;
                        }
                        
                        this._containsId = value;
                    }
                    else
                    {
                        if ((this._containsId != value))
                        {
                            bool oldValue = this._containsId;
                            this._containsId = value;
                            this._isContainsIdExplicitlySet = true;
                            this.VulcanOnPropertyChanged("ContainsId", oldValue, this._containsId);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ContainsId"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        private int _countSetContainsId = 0;

        /// <summary>
        /// Starts at the enum's default value. The recorded Biml default is the text "None", and
        /// GetBimlAttributeFragment writes the attribute only for other values.
        /// </summary>
        private SsisCustomPropertyExpressionType _expressionType;
        private bool _isExpressionTypeExplicitlySet = false;
        /// <summary>
        /// Path: PipelineProperty.expressionType
        /// </summary>
        [AstXNameBindingAttribute("expressionType", PropertyRole.BindingXNameAttributeValue, SchemaType.String, false)]
        public SsisCustomPropertyExpressionType ExpressionType
        {
            get
            {
                return this._expressionType;
            }
            set
            {
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetExpressionType = (this._countSetExpressionType + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._expressionType != value))
                        {
                            this._isExpressionTypeExplicitlySet = true;
                        }
                        
                        this._expressionType = value;
                    }
                    else
                    {
                        if ((this._expressionType != value))
                        {
                            Ixvatro.Biml.SsisEmitter.Model.SsisCustomPropertyExpressionType oldValue = this._expressionType;
                            this._expressionType = value;
                            this._isExpressionTypeExplicitlySet = true;
                            this.VulcanOnPropertyChanged("ExpressionType", oldValue, this._expressionType);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExpressionType"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        private int _countSetExpressionType = 0;

        /// <summary>
        /// Holds the element's inner XML as one raw string, bound to the "__self" path instead of
        /// an attribute. ParseSelf fills it and GetBimlChildFragment writes it back unescaped.
        /// </summary>
        private UnencodedXml _value;
        private bool _isValueExplicitlySet = false;
        /// <summary>
        /// Path: PipelineProperty.__self
        /// </summary>
        [AstXNameBindingAttribute("__self", PropertyRole.BindingXNameAttributeValue, SchemaType.DOM, false)]
        public UnencodedXml Value
        {
            get
            {
                return this._value;
            }
            set
            {
                if (((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetValue = (this._countSetValue + 1);
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._value != value))
                        {
                            this._isValueExplicitlySet = true;
                        }
                        
                        this._value = value;
                    }
                    else
                    {
                        // The change check uses the != operator on UnencodedXml, and the change
                        // hook receives the old and new objects.
                        if ((this._value != value))
                        {
                            Ixvatro.Utility.Xml.UnencodedXml oldValue = this._value;
                            this._value = value;
                            this._isValueExplicitlySet = true;
                            this.VulcanOnPropertyChanged("Value", oldValue, this._value);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
        }
        
        private int _countSetValue = 0;
        
        /// <summary>
        /// Resolves a property by its C# name through a chain of exact, case-sensitive string
        /// comparisons. Bools and the enum come back boxed.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if ((propertyName == "DataType"))
            {
                return this.DataType;
            }
            if ((propertyName == "State"))
            {
                return this.State;
            }
            if ((propertyName == "IsArray"))
            {
                return this.IsArray;
            }
            if ((propertyName == "TypeConverter"))
            {
                return this.TypeConverter;
            }
            if ((propertyName == "UITypeEditor"))
            {
                return this.UITypeEditor;
            }
            if ((propertyName == "ContainsId"))
            {
                return this.ContainsId;
            }
            if ((propertyName == "ExpressionType"))
            {
                return this.ExpressionType;
            }
            if ((propertyName == "Value"))
            {
                return this.Value;
            }
            // Any other name, including the NamedItem members, is resolved by the base class.
            return base.GetPropertyValue(propertyName);
        }
        
        /// <summary>
        /// Copying, merging and incremental XML emission are not available for this type, and each
        /// of these four overrides throws NotImplementedException. Copies are produced through the
        /// Duplicate and DuplicateInto path further down.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        
        #endregion
        
        private void InitializeAstNode()
        {
        }
        
        /// <summary>
        /// Runs the base checks first, then adds an Error for a DataType that no setter call ever
        /// supplied. The message names the item through ItemLabel, so the label must be usable at
        /// validation time.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Tests the assignment count rather than the value, so parsing a dataType attribute
            // with any value, even an empty one, satisfies this check.
            if ((this._countSetDataType < 1))
            {
                validationReporter.Report(this, "DataType", Severity.Error, ValidationCode.DuplicateParameter, ("Required property \'DataType\' was not supplied for \'" 
                                + (this.ItemLabel + "\'.")), "Supply a value for \'DataType\'.");
            }
            
        }
        
        /// <summary>
        /// Chooses the element name from the collection the item sits in. Under a "properties"
        /// collection it is written as "property", and anywhere else the base naming applies.
        /// GetBimlFragment uses this for both the opening and the closing tag.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            if ((this.XmlMapping.PropertyName == "properties"))
            {
                return "property";
            }
            else
            {
                return base.GetSchemaLocalName();
            }
            
        }
        
        /// <summary>
        /// Returns a one-element list holding this item's own ScopeBoundary, so name binding for
        /// this item searches only that boundary.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }
        
        /// <summary>
        /// All four Duplicate overloads end up in the parentItem-plus-mapping overload. Overloads
        /// that take no parent reuse the current ParentItem, and overloads that take no mapping
        /// start from an empty dictionary.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            return this.Duplicate(this.ParentItem);
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }
        
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        
        /// <summary>
        /// Works in two passes over a shared dictionary that maps each source item to its copy. The
        /// mapping step first creates the copies, then DuplicateInto fills in their values.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Must add an entry for this item. The indexer on the next line throws
            // KeyNotFoundException if the mapping step produced none.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Copies values into the copy that the mapping created for this item, passing the same
            // dictionary on so nested references resolve to their copies.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        
        /// <summary>
        /// Base fields are copied before the type check, so a target of the wrong type has already
        /// received the base values by the time the ArgumentException is thrown.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Accepts a PipelineProperty or any subclass. A null target also ends in
            // ArgumentException here, after the base call has run.
            if (((targetItem == null) 
                        || (typeof(PipelineProperty).IsAssignableFrom(targetItem.GetType()) == false)))
            {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
            
            PipelineProperty target = ((PipelineProperty)(targetItem));
            // Assigns through the public setters, so the target's read-only gate, set counters and
            // change notifications all apply. On a read-only target with the override off, every
            // assignment is dropped silently.
            target.DataType = this.DataType;
            target.State = this.State;
            target.IsArray = this.IsArray;
            target.TypeConverter = this.TypeConverter;
            target.UITypeEditor = this.UITypeEditor;
            target.ContainsId = this.ContainsId;
            target.ExpressionType = this.ExpressionType;
            target.Value = this.Value;
        }
        
        /// <summary>
        /// Creates an empty shell under the given parent carrying only the source's XmlMapping
        /// property and element names. No property values are copied, and defaults come from the
        /// SSIS 2008 constructor.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new PipelineProperty(parentItem) {XmlMapping = {
                        PropertyName = this.XmlMapping.PropertyName, 
                        XmlElementName = this.XmlMapping.XmlElementName}};
        }
        
        /// <summary>
        /// Maps a single-segment XML parse path (an attribute name, or "__self" for element
        /// content) to the matching reflected C# property. The names are compared exactly and
        /// case-sensitively.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only names without "/" are matched here. Multi-segment paths go straight to
            // NamedItem, so "a/dataType" never resolves to this class's DataType. A null input
            // throws from IndexOf.
            if ((input.IndexOf("/", System.StringComparison.Ordinal) < 0))
            {
                if ((input == "dataType"))
                {
                    return typeof(PipelineProperty).GetProperty("DataType");
                }
                if ((input == "state"))
                {
                    return typeof(PipelineProperty).GetProperty("State");
                }
                if ((input == "isArray"))
                {
                    return typeof(PipelineProperty).GetProperty("IsArray");
                }
                if ((input == "typeConverter"))
                {
                    return typeof(PipelineProperty).GetProperty("TypeConverter");
                }
                if ((input == "UITypeEditor"))
                {
                    return typeof(PipelineProperty).GetProperty("UITypeEditor");
                }
                // The XML spelling "containsID" maps to the property named ContainsId, so this
                // lookup must keep the two spellings apart.
                if ((input == "containsID"))
                {
                    return typeof(PipelineProperty).GetProperty("ContainsId");
                }
                if ((input == "expressionType"))
                {
                    return typeof(PipelineProperty).GetProperty("ExpressionType");
                }
                if ((input == "__self"))
                {
                    return typeof(PipelineProperty).GetProperty("Value");
                }
            }
            
            // Unmatched single names fall through as well, so the inherited NamedItem attributes
            // resolve there.
            return NamedItem.GetReflectionInfoFromXmlParsePath(input);
        }
        
        /// <summary>
        /// Names the single collection this item may be placed in: the "properties" property of
        /// PipelinePropertyProvider, found through reflection by exact name.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new System.Collections.Generic.List<PropertyInfo> { typeof(PipelinePropertyProvider).GetProperty("properties") };
        }
        
        /// <summary>
        /// Any object that is not a PipelineProperty, including null, compares as structurally
        /// unequal before any field is read.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            PipelineProperty typedValue = (value as PipelineProperty);
            if ((typedValue == null))
            {
                return false;
            }
            
            return this.StructureEquals(typedValue);
        }
        
        /// <summary>
        /// Compares the base structure first, then each property in declaration order, and returns
        /// false at the first difference. Set counters, explicit-set flags and the DefaultValues
        /// table take no part, so two items built for different SSIS versions can still compare
        /// equal.
        /// </summary>
        private bool StructureEquals(PipelineProperty value)
        {
            if ((base.StructureEquals(value) == false))
            {
                return false;
            }
            
            if ((this.DataType != value.DataType))
            {
                return false;
            }
            
            if ((this.State != value.State))
            {
                return false;
            }
            
            if ((this.IsArray != value.IsArray))
            {
                return false;
            }
            
            if ((this.TypeConverter != value.TypeConverter))
            {
                return false;
            }
            
            if ((this.UITypeEditor != value.UITypeEditor))
            {
                return false;
            }
            
            if ((this.ContainsId != value.ContainsId))
            {
                return false;
            }
            
            if ((this.ExpressionType != value.ExpressionType))
            {
                return false;
            }
            
            // Value is compared with the != operator of UnencodedXml, not by the XML text it
            // holds.
            if ((this.Value != value.Value))
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// A fixed type label that the instance FriendlyTypeName returns unchanged, so the value is
        /// the same for every instance.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "PipelineProperty";
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }
        
        /// <summary>
        /// Handles the attributes this class owns and passes every other attribute to the base
        /// parser. Each handled attribute gets two annotations, the owning item and the C# property
        /// name, which tie the XML node back to the model member.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if ((attribute.Name == "containsID"))
            {
                bool parse;
                // bool.TryParse accepts "true" or "false" in any letter case. Any other text
                // leaves ContainsId unchanged, so a value such as "1" keeps the current value
                // without an error. The annotations are added whether or not the parse succeeded.
                if (bool.TryParse(attribute.Value, out parse))
                {
                    this.ContainsId = parse;
                }
                // The item is annotated before the property name. Both annotations are added even
                // when parsing failed.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ContainsId");
            }
            else
            {
                if ((attribute.Name == "dataType"))
                {
                    // The text is stored as given, with no trimming or checks, and this assignment
                    // advances the counter that Validate reads.
                    this.DataType = attribute.Value;
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("DataType");
                }
                else
                {
                    if ((attribute.Name == "expressionType"))
                    {
                        try
                        {
                            // Matches enum member names ignoring case, so "none" parses as None.
                            // Enum.Parse also accepts numeric text. Any exception, for example for
                            // an unknown name, is caught and ignored, which leaves ExpressionType
                            // unchanged.
                            SsisCustomPropertyExpressionType enumParse = ((SsisCustomPropertyExpressionType)(System.Enum.Parse(typeof(SsisCustomPropertyExpressionType), attribute.Value, true)));
                            this.ExpressionType = enumParse;
                        }
                        catch (Exception)
                        {
                        }
                        // The annotations are added after the try block, so they are present even
                        // when the text did not parse.
                        attribute.AddAnnotation(this);
                        attribute.AddAnnotation("ExpressionType");
                    }
                    else
                    {
                        if ((attribute.Name == "isArray"))
                        {
                            bool parse;
                            // Parsed the same way as containsID. Text that TryParse rejects keeps
                            // the current IsArray, and the attribute is still annotated.
                            if (bool.TryParse(attribute.Value, out parse))
                            {
                                this.IsArray = parse;
                            }
                            attribute.AddAnnotation(this);
                            attribute.AddAnnotation("IsArray");
                        }
                        else
                        {
                            if ((attribute.Name == "state"))
                            {
                                // State, typeConverter and UITypeEditor are stored as raw strings,
                                // with no conversion or checks, before they are annotated.
                                this.State = attribute.Value;
                                attribute.AddAnnotation(this);
                                attribute.AddAnnotation("State");
                            }
                            else
                            {
                                if ((attribute.Name == "typeConverter"))
                                {
                                    this.TypeConverter = attribute.Value;
                                    attribute.AddAnnotation(this);
                                    attribute.AddAnnotation("TypeConverter");
                                }
                                else
                                {
                                    if ((attribute.Name == "UITypeEditor"))
                                    {
                                        this.UITypeEditor = attribute.Value;
                                        attribute.AddAnnotation(this);
                                        attribute.AddAnnotation("UITypeEditor");
                                    }
                                    else
                                    {
                                        // Any name not matched above, including the NamedItem
                                        // attributes, is parsed by the base class.
                                        base.ParseAttribute(attribute, context);
                                    }
                                    
                                }
                                
                            }
                            
                        }
                        
                    }
                    
                }
                
            }
            
        }
        
        /// <summary>
        /// Captures the element's child nodes as text rather than parsing them into model items.
        /// Each node's ToString output is joined with no separator, so for the content abc followed
        /// by an empty element b, Value holds "abc&lt;b /&gt;". The element is annotated with this
        /// item and "Value".
        /// </summary>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            string innXml = string.Join(string.Empty, selfElement.Nodes().Select(i => i.ToString()).ToArray());
            this.Value = new UnencodedXml(innXml);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
        }
        
        /// <summary>
        /// The static defaults are what GetDefaultValue reports. DataType, State, TypeConverter and
        /// UITypeEditor report null here, even though PopulateDefaultValues records other text for
        /// the output comparisons.
        /// </summary>
        public static string DataTypeDefaultValue
        {
            get
            {
                return default(string);
            }
        }
        
        public static string StateDefaultValue
        {
            get
            {
                return default(string);
            }
        }
        
        /// <summary>
        /// Returns false, which matches the field's initial value.
        /// </summary>
        public static bool IsArrayDefaultValue
        {
            get
            {
                return false;
            }
        }
        
        public static string TypeConverterDefaultValue
        {
            get
            {
                return default(string);
            }
        }
        
        public static string UITypeEditorDefaultValue
        {
            get
            {
                return default(string);
            }
        }
        
        public static bool ContainsIdDefaultValue
        {
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Matches the "None" text recorded in DefaultValues, which is the value
        /// GetBimlAttributeFragment leaves out.
        /// </summary>
        public static SsisCustomPropertyExpressionType ExpressionTypeDefaultValue
        {
            get
            {
                return SsisCustomPropertyExpressionType.None;
            }
        }
        
        /// <summary>
        /// Looks up the static default by C# property name. Value has no entry here, so "Value" and
        /// any unknown name are passed to NamedItem.GetDefaultValue.
        /// </summary>
        public static new object GetDefaultValue(string propertyName)
        {
            if ((propertyName == "DataType"))
            {
                return DataTypeDefaultValue;
            }
            if ((propertyName == "State"))
            {
                return StateDefaultValue;
            }
            if ((propertyName == "IsArray"))
            {
                return IsArrayDefaultValue;
            }
            if ((propertyName == "TypeConverter"))
            {
                return TypeConverterDefaultValue;
            }
            if ((propertyName == "UITypeEditor"))
            {
                return UITypeEditorDefaultValue;
            }
            if ((propertyName == "ContainsId"))
            {
                return ContainsIdDefaultValue;
            }
            if ((propertyName == "ExpressionType"))
            {
                return ExpressionTypeDefaultValue;
            }
            return NamedItem.GetDefaultValue(propertyName);
        }
        
        /// <summary>
        /// Casts the boxed result to T. A T that does not match the stored type, such as asking for
        /// a string when the default is a bool, throws InvalidCastException.
        /// </summary>
        public static new T GetDefaultValue<T>(string propertyName)
        {
            return ((T)(PipelineProperty.GetDefaultValue(propertyName)));
        }
        
        /// <summary>
        /// Writes this item as Biml text. The element is self-closing when there is no child
        /// content, and otherwise the content is written between the opening and closing tags.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string astCurrentXmlElementName = this.GetSchemaLocalName();
            // The element name comes from GetSchemaLocalName, so an item in a "properties"
            // collection is written as "<property". The same name is reused for the closing tag.
            builder.Append(indentCount, "<{0}", astCurrentXmlElementName);
            this.GetBimlAttributeFragment(builder);
            // The namespace declaration is written only when the caller asks for it, which lets
            // the outermost element carry it while nested elements leave it out.
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }
            
            // With Value null and no base children, the element closes right after its attributes
            // and the closing-tag code below is skipped.
            if ((this.HasAnyBimlChildNodes() == false))
            {
                builder.AppendLine(" />");
                return;
            }
            
            builder.Append(">");
            // Child content is written one indent level deeper. The closing tag follows on the
            // same line as the content, with no indent of its own.
            this.GetBimlChildFragment(builder, (indentCount + 1));
            builder.AppendLine("</{0}>", astCurrentXmlElementName);
        }
        
        /// <summary>
        /// dataType is always written. Each optional attribute after it is written only when
        /// DefaultValues is null, empty, has no entry under that key, or the current value passes
        /// its own differs-from-default test below.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // A null DataType is written as dataType="", so the attribute appears even when it was
            // never set. The text is escaped for use inside a double-quoted attribute.
            builder.Append(" dataType=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((this.DataType == null) ? string.Empty : this.DataType.ToString()));
            string isStateExplicitlySetBimlDefaultValue;
            // With the SSIS 2008 default "default" recorded, State "default" is left out and State
            // "custom" produces state="custom". A null State is also left out, because the test
            // requires a non-null value.
            if (((this.DefaultValues == null) 
                        || ((this.DefaultValues.Count == 0) 
                        || ((this.DefaultValues.TryGetValue("State", out isStateExplicitlySetBimlDefaultValue) == false) 
                        || ((this.State != null) 
                        && (isStateExplicitlySetBimlDefaultValue != this.State.ToString()))))))
            {
                builder.Append(" state=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((this.State == null) ? string.Empty : this.State.ToString()));
            }
            
            string isIsArrayExplicitlySetBimlDefaultValue;
            // The comparison uses bool.ToString(), so it sees "True" or "False". Because of the
            // second test, the attribute is written only when IsArray is true and the recorded
            // default text is not "True". When no default is recorded, false is written as
            // isArray="false".
            if (((this.DefaultValues == null) 
                        || ((this.DefaultValues.Count == 0) 
                        || ((this.DefaultValues.TryGetValue("IsArray", out isIsArrayExplicitlySetBimlDefaultValue) == false) 
                        || ((isIsArrayExplicitlySetBimlDefaultValue != this.IsArray.ToString()) 
                        && (this.IsArray == true))))))
            {
                // The value is lowercased so the output matches the "true" and "false" that
                // ParseAttribute reads back.
                builder.Append(" isArray=\"{0}\"", this.IsArray.ToString().ToLowerInvariant());
            }
            
            string isTypeConverterExplicitlySetBimlDefaultValue;
            // TypeConverter is written only when it is non-null and its text differs from the
            // recorded default. A null value is left out whenever a default exists under this key.
            if (((this.DefaultValues == null) 
                        || ((this.DefaultValues.Count == 0) 
                        || ((this.DefaultValues.TryGetValue("TypeConverter", out isTypeConverterExplicitlySetBimlDefaultValue) == false) 
                        || ((this.TypeConverter != null) 
                        && (isTypeConverterExplicitlySetBimlDefaultValue != this.TypeConverter.ToString()))))))
            {
                builder.Append(" typeConverter=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((this.TypeConverter == null) ? string.Empty : this.TypeConverter.ToString()));
            }
            
            string isUITypeEditorExplicitlySetBimlDefaultValue;
            // UITypeEditor follows the same rule as TypeConverter: it is written only when it is
            // non-null and its text differs from the recorded default.
            if (((this.DefaultValues == null) 
                        || ((this.DefaultValues.Count == 0) 
                        || ((this.DefaultValues.TryGetValue("UITypeEditor", out isUITypeEditorExplicitlySetBimlDefaultValue) == false) 
                        || ((this.UITypeEditor != null) 
                        && (isUITypeEditorExplicitlySetBimlDefaultValue != this.UITypeEditor.ToString()))))))
            {
                builder.Append(" UITypeEditor=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((this.UITypeEditor == null) ? string.Empty : this.UITypeEditor.ToString()));
            }
            
            string isContainsIdExplicitlySetBimlDefaultValue;
            // The same rule as isArray applies: with a default recorded, containsID appears only
            // for a true value, and it is written in lowercase below.
            if (((this.DefaultValues == null) 
                        || ((this.DefaultValues.Count == 0) 
                        || ((this.DefaultValues.TryGetValue("ContainsId", out isContainsIdExplicitlySetBimlDefaultValue) == false) 
                        || ((isContainsIdExplicitlySetBimlDefaultValue != this.ContainsId.ToString()) 
                        && (this.ContainsId == true))))))
            {
                builder.Append(" containsID=\"{0}\"", this.ContainsId.ToString().ToLowerInvariant());
            }
            
            string isExpressionTypeExplicitlySetBimlDefaultValue;
            // Compares the enum member's name against the recorded text "None". With that default
            // present, only values other than None are written, for example
            // expressionType="Expression" if such a member exists.
            if (((this.DefaultValues == null) 
                        || ((this.DefaultValues.Count == 0) 
                        || ((this.DefaultValues.TryGetValue("ExpressionType", out isExpressionTypeExplicitlySetBimlDefaultValue) == false) 
                        || ((isExpressionTypeExplicitlySetBimlDefaultValue != this.ExpressionType.ToString()) 
                        && (this.ExpressionType != SsisCustomPropertyExpressionType.None))))))
            {
                builder.Append(" expressionType=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(this.ExpressionType.ToString()));
            }
            
        }
        
        /// <summary>
        /// Writes base children first and then Value's text. The always-true result is passed back
        /// to the caller unchanged.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            bool restoreXmlProperty = true;
            // Value's text is appended verbatim, without escaping, so the raw XML captured by
            // ParseSelf is written back as markup. A null Value adds nothing.
            builder.Append((this.Value == null) ? string.Empty : this.Value.ToString());
            return restoreXmlProperty;
        }
        
        /// <summary>
        /// A non-null Value counts as child content even when its text is empty. GetBimlFragment
        /// then writes an open and close tag pair instead of a self-closing element.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return ((this.Value != null) 
                        || base.HasAnyBimlChildNodes());
        }
    }
    #endregion
}
