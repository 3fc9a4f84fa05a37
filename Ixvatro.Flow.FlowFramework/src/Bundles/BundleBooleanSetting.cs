/*
 * Holds one boolean setting in a bundle settings tree and keeps it in step with its XML element,
 * its JSON output and its Biml text. Every write in this class goes through the Value setter:
 * SetValue, ParseSelf, CopyFrom, MergeFrom and DuplicateInto all use it. The setter honours the
 * read-only flag and counts writes. It raises notifications and applies matching triggers only
 * when the value actually changes. The _isValueExplicitlySet flag decides whether the value is
 * written back into the mapped XML element. Text output is always lowercase "true"/"false", and
 * JSON leaves out the default false unless defaults are requested.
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

namespace Ixvatro.Flow.FlowFramework.Bundles
{
    public class BundleBooleanSetting: BundleSettingBase
	{
		bool _value;
        /// <summary>
        /// Becomes true only when a write actually changes the value and is never cleared, so
        /// setting the value back to false after a change still counts as explicit.
        /// </summary>
        bool _isValueExplicitlySet;
		/// <summary>
		/// Incremented on every write that passes the read-only check, including writes that store
		/// the same value.
		/// </summary>
		int _countSetValue;

		#region Constructor

		public BundleBooleanSetting(IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}

		#endregion

		#region OnChanged

		/// <summary>
		/// Triggers match by case-insensitive ordinal comparison against bool.ToString(), which gives
		/// "True" or "False". A trigger value of "true" also matches.
		/// </summary>
		void UserOnValueChanged(bool oldValue, bool value)
		{
			// Every matching trigger is applied, in collection order; oldValue plays no part in
			// the match.
			foreach (BundleSettingTrigger t in Triggers)
			{
				if (string.Equals(t.Value, value.ToString(), StringComparison.OrdinalIgnoreCase))
					t.Apply();
			}

		}

		#endregion

		#region ISetting Methods

		public override void SetValue(object value)
		{
			// Base handling runs first. A bool is used directly, and a string goes through
			// bool.TryParse, which ignores case. Any other type, or text such as "yes", leaves
			// Value unchanged.
			base.SetValue(value);

			if (value is bool b)
			{
				Value = b;
				return;
			}

			if (value is string str && bool.TryParse(str, out bool parsedB))
				Value = parsedB;
		}

		public override object GetValue()
		{
			return Value;
		}

		public override string GetJsonValue()
		{
			// Lowercased so the result is a JSON literal, true or false, rather than
			// "True"/"False".
			return Value.ToString().ToLowerInvariant();
		}

		#endregion
		#region Properties

		// Properties

		[AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self)]
		public bool Value
		{
			get => _value;

			set
			{ 
				// Read-only nodes silently drop the write unless the global override is on;
				// nothing is counted, raised or triggered.
				if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                    return;

                _countSetValue++;

                // With change infrastructure disabled, the value is stored without events or
                // triggers, but the explicit-set flag is still tracked so later XML emission
                // behaves the same.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    if (_value != value) 
                        _isValueExplicitlySet = true;
                    _value = value;
                    return;
                }

                // Writing the current value again only bumps the counter: no event, notification
                // or trigger follows.
                if (_value != value)
                {
                    bool oldValue = _value;
                    _value = value;
                    _isValueExplicitlySet = true;

                    // The field is updated before any notification, so handlers read the new
                    // value. Triggers run last, after listeners have seen the change.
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

			// A source of any other type keeps only the base copy and leaves Value untouched;
			// MergeFrom below follows the same rule.
			BundleBooleanSetting sourceSetting = frameworkItem as BundleBooleanSetting;
			if (sourceSetting != null)
			{

				Value = sourceSetting.Value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

			BundleBooleanSetting sourceSetting = frameworkItem as BundleBooleanSetting;
			if (sourceSetting != null)
			{

				Value = sourceSetting.Value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			// Nothing is emitted until the XML mapping is complete. Base properties are emitted
			// first, and only a "Value" action rewrites this element's text.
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
				// An element whose value was never changed keeps its existing text, so the default
				// false is not written into the element.
				if (_isValueExplicitlySet)
				{
					parentXElement.SetValue(Value.ToString().ToLowerInvariant());    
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
			// duplicateMapping[this] must exist after this call, or the indexer below throws
			// KeyNotFoundException.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);

			// The type check runs after base.DuplicateInto. Subclasses are accepted as targets,
			// while null or another type throws ArgumentException.
			if (targetItem == null || !typeof(BundleBooleanSetting).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}

			((BundleBooleanSetting) targetItem).Value = Value;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// A husk carries only the two XML mapping names; its Value stays false and its
			// explicit-set flag stays clear.
			return new BundleBooleanSetting(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			// With defaults off, Value false writes nothing and leaves includeLeadingComma as it
			// was. Value true after an earlier property appends ,"Value": true and sets the flag
			// for the next writer.
			if (Value == true || includeDefaultValues)
			{
				builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "value" : "Value", Value.ToString().ToLowerInvariant());
				includeLeadingComma = true;
			}
		}

		#endregion

		#region XML Parse Caching helpers

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// Any path containing a slash becomes a null switch value and falls through to the
			// base; only the bare "__self" path resolves to the Value property.
			switch (input.IndexOf("/", StringComparison.Ordinal) < 0 ? input : null)
			{
				case "__self":
					return typeof(BundleBooleanSetting).GetProperty("Value");
			}
			return BundleSettingBase.GetReflectionInfoFromXmlParsePath(input);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// Only the Settings property of BundleSettingCategory is offered as a parent for this
			// setting.
			return new List<PropertyInfo> { typeof(BundleSettingCategory).GetProperty("Settings") };
		}        

		#endregion

		#region Structure Comparison
		public override bool StructureEquals(object value)
		{
			return value is BundleBooleanSetting setting && StructureEquals(setting);
		}

		bool StructureEquals(BundleBooleanSetting value)
		{
			// The base structure is compared first, and Value is the only extra field checked; the
			// explicit-set flag and write count are ignored.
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
			get { return "BundleBooleanSetting"; }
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
            
			// Only the element's direct text nodes are joined, so text inside child elements is
			// excluded. <X>True</X> sets true, while empty or non-boolean text leaves Value as it
			// was.
			if(bool.TryParse(string.Join(string.Empty, selfElement.Nodes().OfType<XText>().Select(i => i.Value).ToArray()), out bool val))
				Value = val;

			selfElement.AddAnnotation(this);
			selfElement.AddAnnotation("Value");

            // Child elements go to ParseChild only after the element's own text has been applied.
            foreach (XElement childElement in selfElement.Elements())
            {
				ParseChild(childElement, context);
            }
        }

        #region GetDefaultValue
        /// <summary>
        /// Matches the field's initial value and the value GetJson leaves out.
        /// </summary>
        public static bool ValueDefaultValue => false;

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
            // The boxed result is cast to T, so asking for int on "Value" throws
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
			// With no child nodes the element closes itself; otherwise the value text goes between
			// the open and close tags.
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
            // Any base child content comes first, then the value in the same lowercase form used
            // for XML and JSON.
            builder.Append(Value.ToString().ToLowerInvariant());
            return isContentMultiLine;
        }

        #endregion
	}
}    
