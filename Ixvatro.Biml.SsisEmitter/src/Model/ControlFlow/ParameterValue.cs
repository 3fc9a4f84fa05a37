/*
 * Models one parameter value as a syntax-tree node, with raw inner XML in Value and the
 * DataSubtype, DataType, Encrypted and Name attributes. ParseAttribute and ParseSelf fill the
 * properties from an XML element, and GetBimlFragment writes them back out as markup. Every setter
 * honours the read-only state, counts each accepted call and raises change notifications unless
 * the global disable flag is on. Validate uses those counts to report a missing DataType or Name.
 * Duplication copies the five properties through the setters, while copying, merging and
 * incremental emission throw NotImplementedException.
 */
using ParserContext = Ixvatro.Flow.FlowFramework.Engine.ParserContext;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ixvatro.Biml.Extensions.Linq;
using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.CoreLowerer.SchemaManagement;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.IO;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;

using TextWriter = System.IO.TextWriter;
using StringWriter = System.IO.StringWriter;
using Stream = System.IO.Stream;
using FileStream = System.IO.FileStream;
using FileMode = System.IO.FileMode;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    public class ParameterValue : AstNode
    {
        #region Constructor

        /// <summary>
        /// The constructor passes the parent to the base node and then runs InitializeAstNode,
        /// which has an empty body.
        /// </summary>
        public ParameterValue(IFrameworkItem parentItem) : base(parentItem) { InitializeAstNode();  }

        private void InitializeAstNode()
        {
        }

		#endregion

        #region Properties

		/// <summary>
		/// The "__self" binding means Value comes from the element's own inner content, which
		/// ParseSelf fills, and not from an attribute.
		/// </summary>
		[AstXNameBinding("__self", PropertyRole.Attribute, SchemaType.xs_any)]
		public UnencodedXml Value 
	    { 
			get { return _value; }
			set 
			{
    			// Writes are dropped silently when the node is read-only, unless the global
    			// override flag is set, so neither the counter nor the value changes.
    			if(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (IsAstNodeReadOnly == false))
				{
					// This counts every accepted call, even one that passes the value already
					// stored, so it records that a set happened and not that the value changed.
					_countSetValue++;
					
            	    // When change events are globally disabled, the value is stored without
            	    // notifying anything, but the explicit-set flag still rises on a real change.
            	    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_value != value)
						{
							_isValueExplicitlySet = true;
						}
		
						_value = value;
					    return;
					}

					// Only a value that differs from the stored one updates the explicit-set flag
					// and raises notifications, so setting the same value twice notifies once.
					if(_value != value )
					{
						var oldValue = _value;

						_value = value;
						_isValueExplicitlySet=true;
						VulcanOnPropertyChanged("Value", oldValue, _value);
						if(PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
						}
					}
				}
			}
		}
		private UnencodedXml _value;
		private bool _isValueExplicitlySet;
		private int _countSetValue;
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DataSubType", PropertyRole.Attribute, SchemaType.xs_string)]
		public string DataSubtype 
	    { 
			get { return _dataSubtype; }
			set 
			{
    			if(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (IsAstNodeReadOnly == false))
				{
					_countSetDataSubtype++;
					
            	    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_dataSubtype != value)
						{
							_isDataSubtypeExplicitlySet = true;
						}
		
						_dataSubtype = value;
					    return;
					}

					if(_dataSubtype != value )
					{
						var oldValue = _dataSubtype;

						_dataSubtype = value;
						_isDataSubtypeExplicitlySet=true;
						VulcanOnPropertyChanged("DataSubtype", oldValue, _dataSubtype);
						if(PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DataSubtype"));
						}
					}
				}
			}
		}
		private string _dataSubtype;
		private bool _isDataSubtypeExplicitlySet;
		private int _countSetDataSubtype;
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}DataType", PropertyRole.Attribute, SchemaType.xs_string)]
		public SsisVariableDataType DataType 
	    { 
			get { return _dataType; }
			set 
			{
    			if(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (IsAstNodeReadOnly == false))
				{
					// Because this counter rises before the disabled-events shortcut, Validate
					// still sees an assignment made while notifications are off.
					_countSetDataType++;
					
            	    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
		
						_dataType = value;
					    return;
					}

					// Unlike Value, this also fires on the first set even when it equals the
					// current value, so assigning VT_EMPTY to a new node still notifies once. The
					// disabled-events path never sets the first-set flag.
					if(_dataType !=value || !__isNotFirstSet__dataType )
					{
						__isNotFirstSet__dataType = true;
						var oldValue = _dataType;

						_dataType = value;
						VulcanOnPropertyChanged("DataType", oldValue, _dataType);
						if(PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DataType"));
						}
					}
				}
			}
		}
		private SsisVariableDataType _dataType;
		private bool __isNotFirstSet__dataType;
		private int _countSetDataType;
		[AstXNameBinding("Encrypted", PropertyRole.Attribute, SchemaType.xs_string)]
		public bool Encrypted 
	    { 
			get { return _encrypted; }
			set 
			{
    			if(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (IsAstNodeReadOnly == false))
				{
					_countSetEncrypted++;
					
            	    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
						if (_encrypted != value)
						{
							_isEncryptedExplicitlySet = true;
						}
		
						_encrypted = value;
					    return;
					}

					if(_encrypted != value )
					{
						var oldValue = _encrypted;

						_encrypted = value;
						_isEncryptedExplicitlySet=true;
						VulcanOnPropertyChanged("Encrypted", oldValue, _encrypted);
						if(PropertyChangeNotificationTarget != null)
						{
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Encrypted"));
						}
					}
				}
			}
		}
		private bool _encrypted;
		private bool _isEncryptedExplicitlySet;
		private int _countSetEncrypted;
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Name", PropertyRole.Attribute, SchemaType.xs_string)]
		public string Name 
	    { 
			get { return _name; }
			set 
			{
    			if(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (IsAstNodeReadOnly == false))
				{
					_countSetName++;
					
            	    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
					{
		
						_name = value;
					    return;
					}

					// The first-set rule works as it does for DataType, so a first assignment of
					// null still raises notifications.
					if(_name !=value || !__isNotFirstSet__name )
					{
						__isNotFirstSet__name = true;
						var oldValue = _name;

						_name = value;
						VulcanOnPropertyChanged("Name", oldValue, _name);
						if(PropertyChangeNotificationTarget != null)
						{
							// A name change also raises ScopedName and ItemLabel notifications on
							// the target, so listeners bound to those names are told as well.
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Name"));
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ScopedName"));
							PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ItemLabel"));
						}
					}
				}
			}
		}
		private string _name;
		private bool __isNotFirstSet__name;
		private int _countSetName;
		#endregion

        #region Base Overrides

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
				// Looks properties up by their exact, case-sensitive name; any other name falls
				// through to the base node.
				if (propertyName == "Value") return Value;
				if (propertyName == "DataSubtype") return DataSubtype;
				if (propertyName == "DataType") return DataType;
				if (propertyName == "Encrypted") return Encrypted;
				if (propertyName == "Name") return Name;

			return base.GetPropertyValue(propertyName);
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

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void Validate(ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
			// A count below one means no setter call was ever accepted. For example, an element
			// without DTS:DataType, or one whose DataType text failed to parse, leaves the count
			// at 0 and yields this error even though the getter returns VT_EMPTY.
			if(_countSetDataType < 1)
            {
				//Report an error for missing DataType property.
				validationReporter.Report(this, "DataType", Severity.Error, ValidationCode.RequiredPropertyMissing, "Required property 'DataType' was not supplied for '" + ItemLabel + "'.", "Supply a value for 'DataType'.");
			}
			if(_countSetName < 1)
            {
				//Report an error for missing Name property.
				validationReporter.Report(this, "Name", Severity.Error, ValidationCode.RequiredPropertyMissing, "Required property 'Name' was not supplied for '" + ItemLabel + "'.", "Supply a value for 'Name'.");
			}
		}
		
		public override string GetSchemaLocalName() 	
		{
			// A node mapped under the property name "ParameterValue" is written with the element
			// name "DTS:Property"; any other mapping uses the base name.
			if(XmlMapping.PropertyName == "ParameterValue") return "DTS:Property";
			return base.GetSchemaLocalName();
		}

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Name binding searches only this node's own scope boundary.
            return  new List<IScopeBoundary>() { ScopeBoundary };
        }

        #endregion

        #region Duplication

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
            // The symbol table fills the mapping so that it holds an entry for this node. The next
            // line copies the property values into that entry, which is then returned.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

    	[EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
    	{
           	base.DuplicateInto(targetItem, duplicateMapping);
			// The base copy runs before this type check, so a wrong target can already hold base
			// state when the exception is thrown.
			if(targetItem == null || typeof(ParameterValue).IsAssignableFrom(targetItem.GetType()) == false) throw new ArgumentException("Provided target node is not of the correct type.");
			var duplicateItem = (ParameterValue)targetItem;
			// Assignments go through the public setters, so the copy's set counters rise and
			// Validate treats every property as supplied, even null or default ones.
			duplicateItem.Value = this.Value;
			duplicateItem.DataSubtype = this.DataSubtype;
			duplicateItem.DataType = this.DataType;
			duplicateItem.Encrypted = this.Encrypted;
			duplicateItem.Name = this.Name;
    	}

    	[EditorBrowsable(EditorBrowsableState.Advanced)]
    	public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
    	{
    		// The husk keeps the property and element mapping names, so GetSchemaLocalName on the
    		// copy picks the same element name.
    		return new ParameterValue(parentItem){ XmlMapping = {PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName} };
    	}
        #endregion

		#region Source Tracing
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// An input without "/" is a single binding name and is matched against the same
			// strings used in the attributes above; paths go to the base lookup.
			if(input.IndexOf("/", StringComparison.Ordinal) < 0)
			{
				if( input == "__self") return typeof(ParameterValue).GetProperty("Value");
				if( input == "{www.microsoft.com/SqlServer/Dts}DataSubType") return typeof(ParameterValue).GetProperty("DataSubtype");
				if( input == "{www.microsoft.com/SqlServer/Dts}DataType") return typeof(ParameterValue).GetProperty("DataType");
				if( input == "Encrypted") return typeof(ParameterValue).GetProperty("Encrypted");
				if( input == "{www.microsoft.com/SqlServer/Dts}Name") return typeof(ParameterValue).GetProperty("Name");
			}
			return AstNode.GetReflectionInfoFromXmlParsePath(input);
		}

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
			// Always returns an empty list.
			var potentialParentPropeties = new List<PropertyInfo>();
            return potentialParentPropeties;
        }
        #endregion

        #region Structural Equality

        public override bool StructureEquals(object value)
		{
			// Any object that is not a ParameterValue, including null, compares unequal.
			var astNode = value as ParameterValue;
			return astNode != null && StructureEquals(astNode);
		}

		private bool StructureEquals(ParameterValue value)
		{
			// Base structure is compared first, then each of the five properties; the first
			// difference ends the check.
			if(base.StructureEquals(value) == false) return false;
			if(Value != value.Value) return false;
			if(DataSubtype != value.DataSubtype) return false;
			if(DataType != value.DataType) return false;
			if(Encrypted != value.Encrypted) return false;
			if(Name != value.Name) return false;
			return true;
		}
		#endregion

        #region Friendly Name

	    public static string FriendlyTypeNameStatic => "ParameterValue";
	    [EditorBrowsable(EditorBrowsableState.Advanced)] [Browsable(false)] public override string FriendlyTypeName => FriendlyTypeNameStatic;

	    #endregion

        #region XML Parsing

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
		{
            // Each recognised attribute is annotated with this node and its property name so
            // source positions can be traced back, and the early return keeps the base from
            // handling it again.
            if ((attribute.Name == "{www.microsoft.com/SqlServer/Dts}DataSubType"))
			{
			    DataSubtype = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("DataSubtype");
				return;
			}

			if ((attribute.Name == "{www.microsoft.com/SqlServer/Dts}DataType"))
			{
                try {
					// Parsing ignores case, and Enum.Parse also accepts numeric text, so the
					// integer that GetBimlAttributeFragment writes reads back in. Unparsable text
					// is swallowed, leaving DataType unset so Validate reports it.
					SsisVariableDataType dataType  = (SsisVariableDataType)Enum.Parse(typeof(SsisVariableDataType), attribute.Value, true);
					DataType = dataType;
				}
				catch (Exception)
				{
				}
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("DataType");
				return;
			}

			if ((attribute.Name == "Encrypted"))
			{

				bool encrypted  = false;
				// Only text that bool.TryParse accepts, such as "true" or "False", sets Encrypted;
				// anything else leaves the setter uncalled and the default false in place.
				if (bool.TryParse(attribute.Value, out encrypted)) Encrypted = encrypted;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("Encrypted");
				return;
			}

			if ((attribute.Name == "{www.microsoft.com/SqlServer/Dts}Name"))
			{
			    Name = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation("Name");
				return;
			}
			base.ParseAttribute(attribute, context);
		}

		protected override void ParseSelf(XElement selfElement, ParserContext context)
		{
            // The raw markup of every child node, both text and elements, is joined with no
            // separator, so Value keeps escaped XML and not decoded text.
            var inner2 = string.Join("", selfElement.Nodes().Select(i => i.ToString()).ToArray());

            Value = new UnencodedXml(inner2);
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
		}


		#endregion

        #region Properties Static Members

		/// <summary>
		/// These defaults match the backing fields' initial values, such as VT_EMPTY for DataType
		/// and false for Encrypted.
		/// </summary>
		public static string DataSubtypeDefaultValue => null;
		public static SsisVariableDataType DataTypeDefaultValue => SsisVariableDataType.VT_EMPTY;
		public static bool EncryptedDefaultValue => false;
		public static string NameDefaultValue => null;

	    /// <summary>
	    /// Value has no default entry and falls through to the base lookup, as does any other name.
	    /// </summary>
	    public static object GetDefaultValue(string propertyName)
	    {
				if (propertyName == "DataSubtype") return DataSubtypeDefaultValue;
				if (propertyName == "DataType") return DataTypeDefaultValue;
				if (propertyName == "Encrypted") return EncryptedDefaultValue;
				if (propertyName == "Name") return NameDefaultValue;

			return AstNode.GetDefaultValue(propertyName);
		}
		public static T GetDefaultValue<T>(string propertyName)
		{
			// The cast must match the stored type; asking for a value type where the default is
			// null fails at run time.
			return (T) GetDefaultValue(propertyName);
		}
	    #endregion

        #region Biml Serialization
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
			// The element closes itself when there is no Value and the base reports no children;
			// otherwise the inner content is written between the tags.
			var nodeName = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", nodeName);
			GetBimlAttributeFragment(builder);
			// The default namespace attribute is added only when the caller asks for it, typically
			// for the outermost element written.
			if(includeDefaultNamespace) builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

			if(HasAnyBimlChildNodes() == false) 
            {
				builder.AppendLine(" />");
			}
			else
            {
			    builder.Append(">");
				GetBimlChildFragment(builder, indentCount + 1);
			    // The closing tag is written without indentation, right after the raw inner
			    // content.
			    builder.AppendLine("</{0}>", nodeName);
            }
		}

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
			// DataSubtype is omitted when null and escaped for use inside an attribute otherwise.
			if(DataSubtype != null) builder.Append(" DTS:DataSubType=\"{0}\"", UnencodedXml.EscapeXmlAttribute(DataSubtype == null ? "" : DataSubtype.ToString()));
			// DataType is always written, as its integer value and not its enum name.
			builder.Append(" DTS:DataType=\"{0}\"", (int) DataType);
			// Encrypted is written only when true, in lowercase, so a false value round-trips
			// through the parse default.
			if(Encrypted != false) builder.Append(" Encrypted=\"{0}\"", Encrypted.ToString().ToLowerInvariant());
			// Name is always written, as an empty attribute when null.
			builder.Append(" DTS:Name=\"{0}\"", UnencodedXml.EscapeXmlAttribute(Name == null ? "" : Name.ToString()));
		}

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) 
        {
        	base.GetBimlChildFragment(builder, indentCount);                    
        	// The result is always true, whatever the base wrote or whether Value is null.
        	var hasChildContent = true;
			// Value is appended without escaping, so the inner XML captured by ParseSelf is
			// emitted as markup.
			builder.Append((Value == null ? "" : Value.ToString()));
            return hasChildContent;
        }

        protected override bool HasAnyBimlChildNodes()
        {
			// A non-null Value alone is enough to force an open and close tag pair, even if it
			// holds an empty string.
			return Value != null || base.HasAnyBimlChildNodes();
        }

        #endregion  
    }
}
