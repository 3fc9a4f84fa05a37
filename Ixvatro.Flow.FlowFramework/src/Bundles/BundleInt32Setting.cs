/*
 * Holds one 32-bit integer setting in a bundle settings tree and carries it through XML, JSON and
 * Biml text. All writes in this class go through the Value setter: SetValue, ParseSelf, CopyFrom,
 * MergeFrom and DuplicateInto. The setter respects read-only nodes and counts writes. On a real
 * change it raises notifications and applies the triggers whose text equals the new value. The
 * _isValueExplicitlySet flag controls whether the mapped XML element text is rewritten, and JSON
 * leaves out a zero value unless defaults are requested. Output text uses invariant-culture digits
 * in XML, JSON and Biml.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using System.Xml.Linq;
using System;
using System.Text;
using Ixvatro.Utility.Xml;
using System.Globalization;

namespace Ixvatro.Flow.FlowFramework.Bundles
{
    public class BundleInt32Setting: BundleSettingBase
	{
		int _value;
        /// <summary>
        /// Becomes true only on a write that changes the value and is never reset, so returning to
        /// 0 after a change still counts as explicit.
        /// </summary>
        bool _isValueExplicitlySet;
		/// <summary>
		/// Incremented on each write that gets past the read-only check, whether or not the value
		/// differs.
		/// </summary>
		int _countSetValue;

		#region Constructor

		public BundleInt32Setting(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}

		#endregion

		#region OnChanged

		/// <summary>
		/// Matching is exact ordinal string equality against value.ToString(), which uses the
		/// current culture. For example, 42 matches a trigger value "42" but not "+42" or " 42";
		/// all matching triggers are applied.
		/// </summary>
		void UserOnValueChanged(int oldValue, int value)
		{
			foreach (BundleSettingTrigger t in Triggers)
			{
				if (t.Value == value.ToString())
					t.Apply();
			}

		}

		#endregion

		#region ISetting Methods

		/// <summary>
		/// Base handling runs first. An int is used directly and a string goes through
		/// int.TryParse with the invariant culture. Any other type, or an unparsable string, leaves
		/// Value unchanged.
		/// </summary>
		public override void SetValue(object value)
		{
			base.SetValue(value);

			if (value is int i)
			{
				Value = i;
				return;
			}

			if (value is string str && int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
				Value = parsed;
		}

		public override object GetValue()
		{
			return Value;
		}

		/// <summary>
		/// Invariant-culture digits, a valid JSON number.
		/// </summary>
		public override string GetJsonValue()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion
		#region Properties

		// Properties

		[AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self)]
		public int Value
		{
			get => _value;

			set
			{ 
				// When the node is read-only and the global override is off, the write is dropped
				// before anything is counted or raised.
				if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                    return;

                _countSetValue++;

                // With change infrastructure disabled, the value is stored with no events or
                // triggers, while the explicit-set flag is still kept up to date for XML emission.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    if (_value != value) 
                        _isValueExplicitlySet = true;
                    _value = value;
                    return;
                }

                // Assigning the current value is a no-op apart from the counter.
                if (_value != value)
                {
                    int oldValue = _value;
                    _value = value;
                    _isValueExplicitlySet = true;

                    // The field is already updated, so handlers see the new value; triggers run
                    // only after the property-changed event and the notification target.
                    VulcanOnPropertyChanged("Value", oldValue, _value);
                    if (PropertyChangeNotificationTarget != null)
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
				
					UserOnValueChanged(oldValue, _value);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			if (propertyName == "Value")
				return Value;

			return base.GetPropertyValue(propertyName);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);

			// A source of another type keeps only the base copy; MergeFrom below behaves the same
			// way.
			BundleInt32Setting sourceSetting = frameworkItem as BundleInt32Setting;
			if (sourceSetting != null)
			{

				Value = sourceSetting.Value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

			BundleInt32Setting sourceSetting = frameworkItem as BundleInt32Setting;
			if (sourceSetting != null)
			{

				Value = sourceSetting.Value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			// Emission waits until the XML mapping is complete. Base properties go first, and only
			// a "Value" action or property rewrites the element text.
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForAction(action);

				switch (action.PropertyName)
				{
					case "Value":
						Value_EmitSingletonXml();
						break;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index)
		{		
			if (XmlMapping.IsMappingComplete)
			{
				base.EmitXmlForProperty(propertyName, index);

				switch (propertyName)
				{
					case "Value":
						Value_EmitSingletonXml();
						break;
				}
			}
		}

		private void Value_EmitSingletonXml()
		{
			XContainer parentElement = XmlMapping.GetXObject() as XContainer;
			if (parentElement is XElement parentXElement)
			{
				// A never-changed value leaves the element text alone, so a default 0 is not
				// written into the element.
				if (_isValueExplicitlySet)
				{
					// Invariant digits keep the stored text independent of the current culture,
					// for example "-5" for -5.
					parentXElement.SetValue(Value.ToString(CultureInfo.InvariantCulture));    
				}
			}
		}

		#endregion		

		#region General Methods

		void InitializeAstNode()
		{
		}

		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary> { ScopeBoundary };
		}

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
			// After this call duplicateMapping[this] must be present, or the indexer below throws
			// KeyNotFoundException.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);

			// The check runs after base.DuplicateInto has already run. Derived types pass, and
			// null or any unrelated type throws ArgumentException.
			if (targetItem == null || !typeof(BundleInt32Setting).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}

			((BundleInt32Setting) targetItem).Value = Value;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// The husk copies just the XML mapping names; Value stays 0 and nothing is marked as
			// explicitly set.
			return new BundleInt32Setting(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			// Zero is skipped unless includeDefaultValues is set. Value 0 with defaults off writes
			// nothing; Value -3 after an earlier property appends ,"Value": -3 and sets
			// includeLeadingComma.
			if (Value != 0 || includeDefaultValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "value" : "Value", Value.ToString(CultureInfo.InvariantCulture));
				includeLeadingComma = true;
			}
		}

		#endregion

		#region XML Parse Caching helpers

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// A path with a slash turns into a null switch value and goes to the base lookup; only
			// the exact "__self" path maps to Value.
			switch (input.IndexOf("/", StringComparison.Ordinal) < 0 ? input : null)
			{
				case "__self":
					return typeof(BundleInt32Setting).GetProperty("Value");
			}
			return BundleSettingBase.GetReflectionInfoFromXmlParsePath(input);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// BundleSettingCategory.Settings is the only parent property listed for this type.
			return new List<PropertyInfo> { typeof(BundleSettingCategory).GetProperty("Settings") };
		}

        #endregion

        #region Structure Comparison
        public override bool StructureEquals(object value)
		{
			return value is BundleInt32Setting setting && StructureEquals(setting);
		}

		bool StructureEquals(BundleInt32Setting value)
		{
			// Base structure is checked first, and then only Value is compared; the write count
			// and explicit-set flag play no part.
			if(!base.StructureEquals(value))
				return false;

            if (Value != value.Value)
                return false;

            return true;
		}
		#endregion

		#region FriendlyTypeName

		public new static string FriendlyTypeNameStatic
		{
			get { return "BundleInt32Setting"; }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName
		{
			get { return FriendlyTypeNameStatic; }
		}

		#endregion

		protected override void ParseSelf(XElement selfElement, ParserContext context)
		{
            
			// Only direct text nodes of the element are joined. int.TryParse here uses the current
			// culture and allows surrounding whitespace and a leading sign: "<X> 42 </X>" sets 42,
			// while "4.2" or a number beyond Int32 range leaves Value unchanged.
			if(int.TryParse(string.Join(string.Empty, selfElement.Nodes().OfType<XText>().Select(i => i.Value).ToArray()), out int val))
				Value = val;

			selfElement.AddAnnotation(this);
			selfElement.AddAnnotation("Value");

            // Child elements are parsed after the value text has been applied.
            foreach (XElement childElement in selfElement.Elements())
            {
				ParseChild(childElement, context);
            }
        }

        #region GetDefaultValue
        /// <summary>
        /// Equals the field's initial value and is the value GetJson leaves out.
        /// </summary>
        public static int ValueDefaultValue => 0;

        public static new object GetDefaultValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Value":
                    return ValueDefaultValue;
            }
            return BundleSettingBase.GetDefaultValue(propertyName);
        }

        public static new T GetDefaultValue<T>(string propertyName)
        {
            // The boxed int is cast to T, so asking for long or string on "Value" throws
            // InvalidCastException.
            return (T)GetDefaultValue(propertyName);
        }
        #endregion

        #region GetBimlFragment
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
			string localName = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", localName);
			GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace)
			    builder.Append(@" xmlns=""http://schemas.ixvatro.com/Settings.xsd""");
			// An element with no child nodes is written self-closing; otherwise the content is
			// written between the tags with indentCount + 1.
			if(!HasAnyBimlChildNodes())
			{
				builder.AppendLine(@" />");
				return;
			}
			builder.Append(@">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine("</{0}>", localName);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            bool isContentMultiLine = true;
            // The invariant digits are passed through UnencodedXml.EscapeXmlText after any base
            // child content.
            builder.Append(UnencodedXml.EscapeXmlText(Value.ToString(CultureInfo.InvariantCulture)));
            return isContentMultiLine;
        }

        #endregion
	}
}    
