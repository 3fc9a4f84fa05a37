/*
 * Models one SSIS variable value as an AST node: a raw XML body plus the DTS DataType and
 * DataSubType attributes, parsed from and written back to DTS-namespaced markup. ParseSelf and
 * ParseAttribute fill the three properties through their setters. The setters track change
 * notifications and set counts, and Validate reads the DataType count. GetBimlFragment writes the
 * node back out, relying on the attribute and child fragment overrides and on HasAnyBimlChildNodes
 * to choose between a self-closing and an open/close element. The Duplicate overloads all funnel
 * into one path that builds a symbol-table mapping and then copies the three properties through
 * the target's setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    public class VariableValue : AstNode
    {
        private UnencodedXml _value;
        /// <summary>
        /// The explicit flag turns true only when a set actually changes the value, while the
        /// counter below grows on every accepted set, so re-assigning the current value counts but
        /// is not marked as explicit.
        /// </summary>
        private bool _isValueExplicitlySet;
        private int _countSetValue;
        private string _dataSubtype;
        private bool _isDataSubtypeExplicitlySet;
        private int _countSetDataSubtype;
        private SsisVariableDataType _dataType;
        /// <summary>
        /// Lets the first DataType set after construction raise a change notification even when it
        /// equals the default, since the inequality test alone would suppress it.
        /// </summary>
        private bool __isNotFirstSet__dataType;
        private int _countSetDataType;

        public VariableValue(IFrameworkItem parentItem) : base (parentItem) { InitializeAstNode();  }
        
        [AstXNameBinding("__self", PropertyRole.XmlAttribute, SchemaType.Biml)]
        public UnencodedXml Value
        {
            get { return _value; }
            // Assignments are dropped silently while the node is read-only unless the global
            // override flag is on; a dropped set neither counts nor notifies.
            set
            {
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetValue++;
                    // With the change infrastructure disabled, only the field and the explicit
                    // flag are updated; no property-changed event or singleton notification is
                    // raised.
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (Value != value)
                        {
                            _isValueExplicitlySet = true;
                        }
                        _value = value;
                    }
                    else
                    {
                        if (Value != value)
                        {
                            var oldValue = _value;
                            _value = value;
                            _isValueExplicitlySet = true;
                            VulcanOnPropertyChanged("Value", oldValue, _value);
                            if (PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));
                            }
                        }
                    }
                }
            }
        }
        
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DataSubType", PropertyRole.XmlAttribute, SchemaType.Dts)]
        public string DataSubtype
        {
            get { return _dataSubtype; }
            // Same pattern as Value: for example, setting null while the field is already null
            // increments the counter but leaves the explicit flag false and raises no event.
            set
            {
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetDataSubtype++;
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (DataSubtype != value)
                        {
                            _isDataSubtypeExplicitlySet = true;
                        }
                        _dataSubtype = value;
                    }
                    else
                    {
                        if (DataSubtype != value)
                        {
                            var oldValue = _dataSubtype;
                            _dataSubtype = value;
                            _isDataSubtypeExplicitlySet = true;
                            VulcanOnPropertyChanged("DataSubtype", oldValue, _dataSubtype);
                            if (PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DataSubtype"));
                            }
                        }
                    }
                }
            }
        }
        
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DataType", PropertyRole.XmlAttribute, SchemaType.Dts)]
        public SsisVariableDataType DataType
        {
            get { return _dataType; }
            set
            {
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetDataType++;
                    // This branch stores the value without touching the first-set flag, so a later
                    // notifying set still treats itself as the first one.
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _dataType = value;
                    }
                    else
                    {
                        // Example: the field starts as VT_EMPTY (the default enum value), so the
                        // first notifying set to VT_EMPTY still raises the event, and a second
                        // identical set does not.
                        if (DataType != value || !__isNotFirstSet__dataType)
                        {
                            __isNotFirstSet__dataType = true;
                            var oldValue = _dataType;
                            _dataType = value;
                            VulcanOnPropertyChanged("DataType", oldValue, _dataType);
                            if (PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DataType"));
                            }
                        }
                    }
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Resolves the three own properties by name and defers every other name to the base
            // node.
            switch (propertyName)
            {
                case "Value":
                    return Value;
                case "DataSubtype":
                    return DataSubtype;
                case "DataType":
                    return DataType;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects = false)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        
        private void InitializeAstNode()
        {
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Counts any accepted assignment, including VT_EMPTY or a copy made by DuplicateInto,
            // so only a node whose DataType setter was never reached gets the warning.
            if (_countSetDataType < 1)
            {
                validationReporter.Report(this, "DataType", Severity.Warning, ValidationCode.RequiredPropertyNotExplicitlySet, string.Format("Required property '{0}' was not supplied for '{1}'.", "DataType", ItemLabel), string.Format("Supply a value for '{0}'.", "DataType"));
            }
        }
        
        public override string GetSchemaLocalName()
        {
            // Under the VariableValue property mapping the element is written with the DTS prefix;
            // any other mapping uses the base name.
            if (XmlMapping.PropertyName == "VariableValue")
            {
                return "DTS:VariableValue";
            }
            return base.GetSchemaLocalName();
        }
        
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>{ScopeBoundary};
        }
        
        public override IFrameworkItem Duplicate()
        {
            // Each Duplicate overload fills in the missing parent or mapping and ends in the
            // four-argument version.
            return Duplicate(ParentItem);
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }
        
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The mapping must hold an entry for this node after this call, because the dictionary
            // indexer below throws KeyNotFoundException for a missing key.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy runs before the type check, so a wrong target type is only rejected
            // after the base members have been copied into it.
            if (targetItem == null || !typeof(VariableValue).IsAssignableFrom(targetItem.GetType())) throw new ArgumentException("Provided target node is not of the correct type.");
            VariableValue tyTargetItem = (VariableValue)targetItem;
            // Copying goes through the target's setters, so its read-only gate, set counters and
            // change notifications all apply as for an ordinary assignment.
            tyTargetItem.Value = Value;
            tyTargetItem.DataSubtype = DataSubtype;
            tyTargetItem.DataType = DataType;
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node carrying only the XML mapping names, so the copy keeps the
            // same element name and schema local name.
            return new VariableValue(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
	        // If the input path has no '/', then we must be on the current element.
	        if (input.IndexOf("/", System.StringComparison.Ordinal) < 0)
	        {
		        // The keys match the AstXNameBinding names on the three properties; a slash-free
		        // name that is not listed falls through to the base lookup.
		        switch (input)
		        {
			        case "__self" : 
				        return typeof(VariableValue).GetProperty("Value");
			        case "{www.microsoft.com/SqlServer/Dts}DataSubType" : 
				        return typeof(VariableValue).GetProperty("DataSubtype");
			        case "{www.microsoft.com/SqlServer/Dts}DataType" : 
				        return typeof(VariableValue).GetProperty("DataType");
                }
	        }
	        return AstNode.GetReflectionInfoFromXmlParsePath(input);
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
	        // Returns a new empty list on every call.
	        return new List<PropertyInfo>{};
        }
        
        public override bool StructureEquals(object value)
        {
            VariableValue typedValue = value as VariableValue;
            // A null argument or an object of another type compares unequal instead of throwing.
            return typedValue != null && StructureEquals(typedValue);
        }
        
        bool StructureEquals(VariableValue value)
        {
            // The base comparison runs first, and then the three properties are compared in order;
            // the first mismatch ends the check.
            if (!base.StructureEquals(value)) return false;
            if (Value != value.Value) return false;                                    
            if (DataSubtype != value.DataSubtype) return false;                                    
            if (DataType != value.DataType) return false;                                    
            return true;
        }

        public static string FriendlyTypeNameStatic
        {
            get { return "VariableValue"; }
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        [System.ComponentModel.Browsable(false)]
        public override string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }
        
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            switch (attribute.Name.ToString())
            {
                // Each parsed attribute is annotated with this node and the property name, linking
                // the source XAttribute back to the property it filled.
                case "{www.microsoft.com/SqlServer/Dts}DataSubType":
                    DataSubtype = attribute.Value;
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("DataSubtype");
                    break;
                case "{www.microsoft.com/SqlServer/Dts}DataType":
                    try
                    {
                        // Case-insensitive, so "vt_empty" and "VT_EMPTY" parse alike, and
                        // Enum.Parse also accepts numeric text, which matches the integer form
                        // written by GetBimlAttributeFragment.
                        SsisVariableDataType enumDataType = (SsisVariableDataType) Enum.Parse(typeof(SsisVariableDataType), attribute.Value, ignoreCase: true);
                        DataType = enumDataType;
                    }
                    catch (Exception) { }
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("DataType");
                    break;
	            default:
                    base.ParseAttribute(attribute, context);
                    break;
            }
        }
        
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // Joins the string form of every child node with no separator, keeping inner markup as
            // raw text; for example, a body of text "abc" followed by an empty element x becomes
            // "abc<x />".
            string elementString = string.Join(string.Empty, selfElement.Nodes().Select(i => i.ToString()).ToArray());
            // An element with no children still gets an empty, non-null Value, so
            // HasAnyBimlChildNodes later reports a child and the element is written with open and
            // close tags.
            Value = new UnencodedXml(elementString);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
        }

        
        public static string DataSubtypeDefaultValue
        {
            get { return null; }
        }
        
        public static SsisVariableDataType DataTypeDefaultValue
        {
            // Matches the field's initial value, since VT_EMPTY is what an unset enum field of
            // this type reads as.
            get { return SsisVariableDataType.VT_EMPTY; }
        }
        
        public static object GetDefaultValue(string propertyName)
        {
            // Value has no entry here, so its name goes to the base default lookup.
            switch(propertyName)
            {
                case "DataSubtype":
                    return DataSubtypeDefaultValue;
                case "DataType":
                    return DataTypeDefaultValue;
                default:
                    return AstNode.GetDefaultValue(propertyName);
            }
        }
        
        public static T GetDefaultValue<T>(string propertyName)
        {
            // Unboxes or casts the untyped default; a T that does not match throws, and asking a
            // value type for the null DataSubtype default throws as well.
            return (T)GetDefaultValue(propertyName);
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = GetSchemaLocalName();
            // The element name comes from GetSchemaLocalName, so the DTS prefix is applied under
            // the VariableValue mapping.
            builder.Append(indentCount, "<{0}", elementName);
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                // Only added when the caller asks for the default namespace, so nested fragments
                // can skip it.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }
            // A null Value with no base children gives a self-closing element; any non-null Value,
            // even an empty one, gives an open/close pair.
            if(!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.Append(">");
                GetBimlChildFragment(builder, indentCount + 1);
                // The body is written inline right after the opening tag and the closing tag
                // follows it directly.
                builder.AppendLine("</{0}>", elementName);
            }
        }
        
        protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // DataSubType is left out entirely when null, but DataType is always written.
            if (DataSubtype != null)
            {
                builder.Append(" DTS:DataSubType=\"{0}\"", UnencodedXml.EscapeXmlAttribute((DataSubtype == null ? string.Empty : DataSubtype.ToString())));
            }
            // Written as the enum's integer value rather than its name, for example VT_EMPTY
            // becomes its numeric code.
            builder.Append(" DTS:DataType=\"{0}\"", (int)DataType);
        }
        
        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            bool printedChild = true;
            // Value is appended as-is without escaping, unlike the escaped attributes, so the
            // markup kept by ParseSelf is written back out as markup.
            builder.Append(Value == null ? string.Empty : Value.ToString());
            // Reports a printed child even when Value is null and nothing was appended.
            return printedChild;
        }

        protected override bool HasAnyBimlChildNodes()
        {
	        // A non-null Value short-circuits the base check, so the base children are only
	        // consulted when Value is null.
	        return Value != null ? true : base.HasAnyBimlChildNodes();
        }
    }
}
