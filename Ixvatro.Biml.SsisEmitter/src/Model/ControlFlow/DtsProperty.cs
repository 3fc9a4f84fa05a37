/*
 * Models one DTS:Property entry of an SSIS package as a Biml AST node, holding a name, a text
 * value, a data type, an optional event name and nested entries of the same type. Parsing runs
 * from ParseAttribute, ParseSelf and ParseChild into the public setters, which apply the read-only
 * and change-notification rules and record which values were set explicitly. Emission runs the
 * other way through GetBimlFragment, which writes the attributes, then the nested entries, then
 * the text. Changes to the Properties collection are routed through
 * NotifyCollectionPropertyChanged, which tags each added child as belonging to Properties, and
 * GetSchemaLocalName relies on that tag to choose the element name. Duplication expects a
 * source-to-copy map built up front, then fills the copies field by field and child by child.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Data.SqlTypes;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.DataStructures;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.DataType;


namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// Each instance is one node of a tree: Properties holds child DtsProperty nodes, and
    /// ParseChild and DuplicateInto place children under this node, so entries can nest to any
    /// depth.
    /// </summary>
    public class DtsProperty : AstNode, INameValueMapping
    {    
        #region Private Member Variables
        
        private string _name;
        /// <summary>
        /// Set to true only when a setter actually changes the value; nothing in this class clears
        /// it again, so an assignment of the same value leaves it false.
        /// </summary>
        private bool _isNameExplicitlySet = false;
        /// <summary>
        /// Counts every write the read-only guard lets through, including writes that leave the
        /// value unchanged, but not writes blocked on a read-only node.
        /// </summary>
        private int _countSetName = 0; // This is strictly used for unit testing: it doesn't make sense to verify that a property was never set after initialization
        
        private string _value;
        private bool _isValueExplicitlySet = false;
        private int _countSetValue = 0; // This is strictly used for unit testing: it doesn't make sense to verify that a property was never set after initialization
        
        /// <summary>
        /// Starts as DT_WSTR from InitializeAstNode, and GetBimlAttributeFragment omits the
        /// attribute while it still holds that value.
        /// </summary>
        private SsisDataType _dataType;
        private bool _isDataTypeExplicitlySet = false;
        private int _countSetDataType = 0; // This is strictly used for unit testing: it doesn't make sense to verify that a property was never set after initialization
        
        private string _eventName;
        private bool _isEventNameExplicitlySet = false;
        private int _countSetEventName = 0; // This is strictly used for unit testing: it doesn't make sense to verify that a property was never set after initialization
        
        /// <summary>
        /// Created once in InitializeAstNode and exposed only through a getter, so the reference
        /// never changes, though its contents do.
        /// </summary>
        private VulcanCollection<DtsProperty> _properties;

        #endregion

        #region Constructors
    
        /// <summary>
        /// The base constructor runs first, then InitializeAstNode, so Properties is never null and
        /// DataType is DT_WSTR before any parsing or setting happens.
        /// </summary>
        public DtsProperty(IFrameworkItem parentItem) : base(parentItem)
        {
            InitializeAstNode();
        }
        
        #endregion

        #region Unnatural Property
        
        public object RawData 
        { 
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        #endregion Unnatural Property

        #region Public Properties
    
        /// <summary>
        /// The XName string here must match the one in ParseAttribute and
        /// GetReflectionInfoFromXmlParsePath, because those three map the same DTS:Name attribute
        /// in and out of this property.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Name", PropertyRole.Natural, SchemaType.Attribute, false)]
        public string Name
        {
            get
            {
                return _name;
            }
            
            set
            {
                // Writes to a read-only node are dropped silently unless the global override flag
                // is set; no exception is raised.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                { 
                    _countSetName++; 
                    // With the change infrastructure disabled the value is stored and the explicit
                    // flag is still updated, but no change events are raised, so listeners do not
                    // hear of this write.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_name != value)
                        {
                            _isNameExplicitlySet = true;
                        }
                        
                        _name = value;
                        return;
                    }
                    // String inequality here compares by value, so setting "A" over "A", or null
                    // over null, counts as no change and raises nothing.
                    if (_name != value)
                    {
                        string oldValue = _name;
                        _name = value;
                        _isNameExplicitlySet = true;
                        // The old value is captured before assignment so the notification carries
                        // both the previous and the new name.
                        VulcanOnPropertyChanged("Name", oldValue, _name);
                        
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Name"));
                            // A Name change also announces ScopedName and ItemLabel, so anything
                            // bound to those two properties is told to refresh along with Name.
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ScopedName"));
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ItemLabel"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The "__self" binding maps Value to the element's own text content rather than to an
        /// attribute; ParseSelf reads it and GetBimlChildFragment writes it after any nested
        /// entries.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Natural, SchemaType.Element, false)]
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
                    _countSetValue++; 
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_value != value)
                        {
                            _isValueExplicitlySet = true;
                        }
                        
                        _value = value;
                        return;
                    }
                    // Only a real change updates the flag and notifies the base and the target;
                    // unlike Name, no dependent property names are announced.
                    if (_value != value)
                    {
                        string oldValue = _value;
                        _value = value;
                        _isValueExplicitlySet = true;
                        VulcanOnPropertyChanged("Value", oldValue, _value);
                        
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The attribute text is parsed into the enum in ParseAttribute, while emission writes the
        /// enum's integer value.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DataType", PropertyRole.Natural, SchemaType.Attribute, false)]
        public SsisDataType DataType
        {
            get
            {
                return _dataType;
            }
            
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                { 
                    _countSetDataType++; 
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_dataType != value)
                        {
                            _isDataTypeExplicitlySet = true;
                        }
                        
                        _dataType = value;
                        return;
                    }
                    // Enum values are compared directly, so reassigning the current member is
                    // treated as no change.
                    if (_dataType != value)
                    {
                        SsisDataType oldValue = _dataType;
                        _dataType = value;
                        _isDataTypeExplicitlySet = true;
                        VulcanOnPropertyChanged("DataType", oldValue, _dataType);
                        
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DataType"));
                        }
                    }
                }
            }
        }

        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}EventName", PropertyRole.Natural, SchemaType.Attribute, false)]
        public string EventName
        {
            get
            {
                return _eventName;
            }
            
            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                { 
                    _countSetEventName++; 
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_eventName != value)
                        {
                            _isEventNameExplicitlySet = true;
                        }
                        
                        _eventName = value;
                        return;
                    }
                    // Follows the same steps as the other setters: guard, count, bulk-mode
                    // shortcut, then notify only on a real change.
                    if (_eventName != value)
                    {
                        string oldValue = _eventName;
                        _eventName = value;
                        _isEventNameExplicitlySet = true;
                        VulcanOnPropertyChanged("EventName", oldValue, _eventName);
                        
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("EventName"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The final true in the binding marks this as a collection of child elements, each bound
        /// to a DTS:Property element.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Property", PropertyRole.Natural, SchemaType.Element, true)]
        public VulcanCollection<DtsProperty> Properties
        {
            get
            {
                return _properties;
            }
        }
        
        #endregion

        #region Protected & Internal Methods
            
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Lookup by property name; the case strings must match the public property names
            // exactly, and any other name, including an unknown one, is passed to AstNode.
            switch(propertyName)
            {
                case "Name":
                    return Name;
                case "Value":
                    return Value;
                case "DataType":
                    return DataType;
                case "EventName":
                    return EventName;
                case "Properties":
                    return Properties;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }
        
        #endregion
        
        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Only the "Properties" collection gets local handling; the base class is told about
            // every collection change whatever its name.
            switch (propertyName)
            {
                case "Properties":
                    this._properties_CollectionChanged(sender, e);
                    break;
                default:
                    break;
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        
        private void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace carry new items to tag; Remove, Move and Reset are forwarded
            // without touching any item.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // foreach casts each new item to IFrameworkItem, so adding an object that does not
                // implement it throws InvalidCastException here.
                foreach (IFrameworkItem item in e.NewItems)
                {
                    // This tag is what GetSchemaLocalName checks, so a child added through the
                    // collection is emitted as DTS:Property even if it was created without the
                    // tag.
                    item.XmlMapping.PropertyName = "Properties";
                }
            }

            // The node raises its own collection notification first, then forwards it to the
            // notification target if one is attached.
            VulcanOnCollectionPropertyChanged("Properties", e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        #endregion
        
        #region Private Methods
    
        private void InitializeAstNode()
        {
            _dataType = SsisDataType.DT_WSTR;
            // The object initializer gives the collection this node as its parent and the name
            // "Properties" from the start.
            _properties = new VulcanCollection<DtsProperty>
            {
                ParentItem = this,
                PropertyName = "Properties"
            };
        }
        
        #endregion

        #region Overrides

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // A fresh collection is built on each call, so callers can change the result without
            // affecting this node.
            VulcanCollection<IFrameworkItem> definedNodes = new VulcanCollection<IFrameworkItem>();
            definedNodes.AddRange(base.DefinedAstNodes());

            // Only direct children are added; their own nested entries are not expanded here.
            if (_properties != null)
            {
                foreach (DtsProperty item in _properties)
                {
                    definedNodes.Add(item);
                }
            }

            return definedNodes;
        }
        
        /// <summary>
        /// This picks the element name from the owner type and from the collection the entry sits
        /// in. Under a DtsProperty, a PropertyProvider, the listed 2012 types and PackageParameter
        /// the name is "DTS:Property". It only works if
        /// XmlMapping.PropertyName is "Properties", which ParseChild and
        /// _properties_CollectionChanged both set.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            if (ParentItem is DtsProperty && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is PropertyProvider && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is Executable2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is Configuration2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is LogProvider2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is ConnectionManager2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is LoggingOptions2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is PrecedenceConstraint2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is Variable2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is ForEachVariableMapping2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is PackageVariable2012 && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            if (ParentItem is PackageParameter && XmlMapping.PropertyName == "Properties")
            {
                return "DTS:Property";
            }
            // Any other parent type, or an entry whose XmlMapping.PropertyName is not
            // "Properties", falls back to AstNode's element name.
            return base.GetSchemaLocalName();
        }
        
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() 
        {
            // Returns a single-element list holding this node's ScopeBoundary, so binding searches
            // see exactly one boundary for this node.
            return new List<IScopeBoundary>{ ScopeBoundary };
        }

        public override IFrameworkItem Duplicate()
        {
            // The Duplicate overloads chain down to the two-argument form; without a parent the
            // copy reuses this node's parent, and without a map a fresh empty map is used.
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
            // This call fills duplicateMapping with a copy for this node and for its defined
            // descendants; the lookups below and in DuplicateInto depend on those entries
            // existing.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // The copy returned is the one the map holds for this node, so callers always receive
            // the same instance that DuplicateInto filled.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so a target of the wrong type may
            // already be partly written when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !typeof(DtsProperty).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DtsProperty targetNode = (DtsProperty) targetItem;
    
            // Copying goes through the public setters, so the target's read-only guard and change
            // notifications apply to each field.
            targetNode.Name = Name;
            targetNode.Value = Value;
            targetNode.DataType = DataType;
            targetNode.EventName = EventName;
            
            foreach(DtsProperty item in this.Properties)
            {
                // Each child's copy must already be in the map; a child without an entry makes the
                // Dictionary indexer throw KeyNotFoundException.
                IFrameworkItem duplicateItem = duplicateMapping[item];
                // The copy is added to the target's collection before it is filled, so the Add
                // notification tags it as belonging to Properties first.
                targetNode.Properties.Add((DtsProperty)duplicateItem);
                item.DuplicateInto(duplicateItem, duplicateMapping);
            }
            
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A husk is an empty node under the given parent that carries only the XML mapping
            // names; DuplicateInto fills in the values later.
            var duplicateItem = new DtsProperty(parentItem);
            duplicateItem.XmlMapping.PropertyName = this.XmlMapping.PropertyName;
            duplicateItem.XmlMapping.XmlElementName = this.XmlMapping.XmlElementName;    
            
            return duplicateItem;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only single-segment paths are matched here; any path containing "/" goes straight to
            // AstNode, as does an unmatched single segment.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                switch(input)
                {
                    case "{www.microsoft.com/SqlServer/Dts}Name":
                        return typeof(DtsProperty).GetProperty("Name");
                    case "__self":
                        return typeof(DtsProperty).GetProperty("Value");
                    case "{www.microsoft.com/SqlServer/Dts}DataType":
                        return typeof(DtsProperty).GetProperty("DataType");
                    case "{www.microsoft.com/SqlServer/Dts}EventName":
                        return typeof(DtsProperty).GetProperty("EventName");
                    // The collection is keyed by its property name, not by an XName, unlike the
                    // three attribute entries above.
                    case "Properties":
                        return typeof(DtsProperty).GetProperty("Properties");
                    default:
                        break;
                }
            }

            return AstNode.GetReflectionInfoFromXmlParsePath(input);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // Lists the Properties collections of the other node types that can hold DtsProperty
            // children, one entry for each of the eleven types.
            return new List<System.Reflection.PropertyInfo>
            {
                typeof(PropertyProvider).GetProperty("Properties"),
                typeof(Executable2012).GetProperty("Properties"),
                typeof(Configuration2012).GetProperty("Properties"),
                typeof(LogProvider2012).GetProperty("Properties"),
                typeof(ConnectionManager2012).GetProperty("Properties"),
                typeof(LoggingOptions2012).GetProperty("Properties"),
                typeof(PrecedenceConstraint2012).GetProperty("Properties"),
                typeof(Variable2012).GetProperty("Properties"),
                typeof(ForEachVariableMapping2012).GetProperty("Properties"),
                typeof(PackageVariable2012).GetProperty("Properties"),
                typeof(PackageParameter).GetProperty("Properties")
            };
        }
        
        public override bool StructureEquals(object value)
        {
            // A null value or an object of another type makes the cast give null, so the result is
            // false without comparing anything.
            var compareValue = value as DtsProperty;
            if(compareValue != null)
            {
                return StructureEquals(compareValue);
            }
            return false;
        }
        
        private bool StructureEquals(DtsProperty value)
        {
            // The base comparison runs first, and any failing field ends the comparison at once.
            if (!base.StructureEquals(value))
            {
                return false;
            }
            
            // String comparisons are by value, so two nodes with equal names but different string
            // instances still match.
            if (Name != value.Name)
            {
                return false;
            }
            
            if (Value != value.Value)
            {
                return false;
            }
            
            if (DataType != value.DataType)
            {
                return false;
            }
            
            if (EventName != value.EventName)
            {
                return false;
            }
            
            if (this.Properties.Count != value.Properties.Count)
            {
                return false;
            }
            else
            {
                // Children are compared by position, so the same entries in a different order are
                // not equal.
                for(int i = 0;i < this.Properties.Count;i++)
                {
                    // The reference check short-circuits identical or both-null slots; if only the
                    // left slot is null the result is false, and if only the right is null the
                    // recursive call returns false through the cast in the public overload.
                    if (this.Properties[i] != value.Properties[i])
                    {
                        if (this.Properties[i] == null || !this.Properties[i].StructureEquals(value.Properties[i]))
                        {
                            return false;
                        }
                    }
                }
            }
            
            return true;
        }

        public static string FriendlyTypeNameStatic
        {
            // The static form lets callers get the name without an instance; the instance property
            // below returns the same string.
            get { return "DtsProperty"; }
        }
        
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }
        
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem> > GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem> > results = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem> >();
            // Collects the base node's references first, then recurses into every child, so
            // references from nested entries at any depth are included.
            results.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            
            foreach(DtsProperty item in Properties)
            {
                results.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            
            return results;
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Attribute names are compared as full XNames, so only attributes in the DTS namespace
            // are handled here; all others go to the base parser.
            if (attribute.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}DataType"))
            {
                try 
                {
                    // Enum.Parse with ignoreCase accepts member names in any case and numeric
                    // strings, so the integer written by GetBimlAttributeFragment reads back to
                    // the same member.
                    SsisDataType parsedValue = (SsisDataType) Enum.Parse(typeof(SsisDataType), attribute.Value, true);
                    DataType = parsedValue;
                } catch(Exception) { }
                // The two annotations record on the source attribute which node and which property
                // it fed.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DataType");
            }
            else if (attribute.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}EventName"))
            {
                // The attribute text is taken as is, so an empty attribute gives an empty string
                // rather than null, and the attribute is then written back on emission.
                EventName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EventName");
            }
            else if (attribute.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}Name"))
            {
                Name = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Name");
            }
            else
                base.ParseAttribute(attribute, context);
        }
        
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // This joins the unescaped text of the direct text nodes only; nested elements are
            // parsed as child entries, so Value holds plain text. An element with no nodes
            // gives an empty string, not null, and HasAnyBimlChildNodes then still treats the
            // entry as having content.
            string value = String.Join(String.Empty, selfElement.Nodes().OfType<XText>().Select(i => i.Value).ToArray());
            Value = value;
            // The element itself is annotated with this node and "Value", linking the text back to
            // this property.
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
        }
        
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if(child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}Property"))
            {
                // The child is created with this node as its parent, and its mapping name is set
                // before parsing, so it already reports the DTS:Property name while its own
                // content is read.
                DtsProperty item = new DtsProperty(this);
                item.BimlFile = context.BimlFile;
                item.XmlMapping.PropertyName = "Properties";
                item.XmlMapping.FlowFile = context.BimlFile;
                item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext subContext = context.CreateSubContext(child, item);
                // The child is parsed fully before it is added, so the Add notification carries a
                // populated entry.
                item.ParseInto(subContext);
                this.Properties.Add(item);
                return;
            }
            else
                base.ParseChild(child, context);
        }
        
        public static string NameDefaultValue
        {
            get
            {
                // All three string defaults are null, which matches the fields' starting values,
                // and null values are left out of emitted attributes.
                return null;
            }
        }
        
        public static string ValueDefaultValue
        {
            get
            {
                return null;
            }
        }
        
        public static string EventNameDefaultValue
        {
            get
            {
                return null;
            }
        }
        
        /// <summary>
        /// Names other than these three, DataType and Properties among them, fall through to
        /// AstNode's defaults.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
            switch(propertyName)
            {
            case "Name":
                return NameDefaultValue;
            case "Value":
                return ValueDefaultValue;
            case "EventName":
                return EventNameDefaultValue;
            default:
                return AstNode.GetDefaultValue(propertyName);
            }
        }
        
        public static T GetDefaultValue<T>(string propertyName)
        {
            // The object is cast to T, so with a null default T must be a reference type or a
            // nullable type; a non-nullable value type throws on the cast.
            return (T) GetDefaultValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // The local name is worked out once and reused for the closing tag, so both tags
            // always match.
            var localName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", localName);

            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                // The default namespace is written only when the caller asks for it; nested
                // entries are emitted with false, so only the outermost element carries it.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }
            // With no child nodes the element closes itself; for example, Name "A" with null Value
            // and no children gives <DTS:Property DTS:Name="A" />.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.Append(">");
            // Children are indented one level deeper; for Name "A", Value "x" and no children the
            // output is <DTS:Property DTS:Name="A">x</DTS:Property>.
            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine("</{0}>", localName);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Attributes are escaped before writing, and a null Name or EventName writes no
            // attribute at all.
            if(Name != null) builder.Append(" DTS:Name=\"{0}\"", UnencodedXml.EscapeXmlAttribute((Name == null ? string.Empty : Name.ToString())));
            // The enum is written as its integer value, for example a member with value n gives
            // DTS:DataType="n", and DT_WSTR is left out entirely.
            if(DataType != SsisDataType.DT_WSTR) builder.Append(" DTS:DataType=\"{0}\"", (int)DataType);
            if(EventName != null) builder.Append(" DTS:EventName=\"{0}\"", UnencodedXml.EscapeXmlAttribute((EventName == null ? string.Empty : EventName.ToString())));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            // Nested entries are written before the text, so in the output the text follows them;
            // ParseSelf joins all direct text nodes and so reads it back as the same value.
            if(Properties.Count > 0)
            {
                foreach(DtsProperty item in Properties)
                {
                    item.GetBimlFragment(builder, indentCount, false);
                }
            }

            bool hasAnyChildFragments = true;
            // A null Value writes nothing here, so null and an empty string give the same text,
            // but only an empty string makes the element non-empty through HasAnyBimlChildNodes.
            builder.Append(UnencodedXml.EscapeXmlText(Value == null ? string.Empty : Value.ToString()));
            
            
            // The method reports child content even when both Properties and Value are empty.
            return hasAnyChildFragments;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A Value of "" counts as content, so such an entry is written as an open and close
            // tag pair rather than a self-closing tag.
            return Properties.Count > 0 || Value != null || base.HasAnyBimlChildNodes();
        }

        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // This explicit interface implementation forwards the call to the base class method of
            // the same name.
            base.ForceNotifyPropertyChanged(propertyName);
        }
        
        #endregion
    }
}
