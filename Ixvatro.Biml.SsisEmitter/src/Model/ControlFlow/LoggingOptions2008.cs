/*
 * Concrete logging options that the factory returns when the context's SsisVersion is below
 * Ssis2012. It adds working duplication on top of the abstract base: the Duplicate overloads
 * funnel into one that fills a source-to-copy mapping through the SymbolTable and then copies into
 * the mapped target. It also writes the selected log providers and the Properties items as child
 * Biml elements. Everything else, including parsing and the provider collection, is inherited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	#region LoggingOptions2008
	/// <summary>
	/// Represents the DTS logging options emitted for SSIS 2008.
	/// </summary>
	public class LoggingOptions2008 : LoggingOptions
	{
		/// <summary>
		/// Initializes a new instance of <see cref="LoggingOptions2008" /> using the specified parent node.
		/// </summary>
		public LoggingOptions2008(IFrameworkItem parentItem)
			: base(parentItem)
		{
			// Calls this class's own private method, not the base one; both run, the base one
			// first from the base constructor, and this one does nothing.
			this.InitializeAstNode();
		}
		private void InitializeAstNode()
		{
		}
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			return new List<IScopeBoundary>() { this.ScopeBoundary };
		}
		public override IFrameworkItem Duplicate()
		{
			// The convenience overloads default the parent to the current ParentItem and the
			// mapping to a new empty dictionary, then reach the four-argument overload.
			return this.Duplicate(this.ParentItem);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return this.Duplicate(this.ParentItem, duplicateMapping);
		}
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The SymbolTable call fills duplicateMapping before it is read. The next line needs
			// an entry for this node, and the base DuplicateInto needs one for each selected log
			// provider.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			this.DuplicateInto(duplicateMapping[this], duplicateMapping);
			// Returns the same mapped object that DuplicateInto has just filled.
			return (IFrameworkItem)duplicateMapping[this];
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The base copies the selected providers before this stricter type check runs; this
			// class adds no further state to copy.
			base.DuplicateInto(targetItem, duplicateMapping);
			if (targetItem == null || !typeof(LoggingOptions2008).IsAssignableFrom(targetItem.GetType()))
				throw new ArgumentException("Provided target node is not of the correct type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Creates an empty node with no providers. The nested XmlMapping initializer assigns
			// the two names into the new instance's existing XmlMapping object and does not
			// replace that object.
			return new LoggingOptions2008(parentItem)
			{
				XmlMapping =
				{
					PropertyName = this.XmlMapping.PropertyName,
					XmlElementName = this.XmlMapping.XmlElementName
				}
			};
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			input.IndexOf("/", StringComparison.Ordinal);
			// Resolution is delegated entirely to the base path lookup.
			return LoggingOptions.GetReflectionInfoFromXmlParsePath(input);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			return new List<PropertyInfo>() { };
		}
		public override bool StructureEquals(object value)
		{
			// Null, or any object that is not a LoggingOptions2008, compares unequal.
			LoggingOptions2008 matchValue = value as LoggingOptions2008;
			if (matchValue != null)
			{
				return this.StructureEquals(matchValue);
			}
			return false;
		}
		private bool StructureEquals(LoggingOptions2008 value)
		{
			// There are no extra members to compare, so equality is exactly the base structural
			// equality.
			if (!base.StructureEquals(value)) return false;
			return true;
		}
		public static string FriendlyTypeNameStatic
		{
			get
			{
				return nameof(LoggingOptions2008);
			}
		}
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName
		{
			get
			{
				return LoggingOptions2008.FriendlyTypeNameStatic;
			}
		}
		/// <summary>
		/// Returns the default value for a given property.  Returns null for properties without default values.
		/// </summary>
		public static object GetDefaultValue(string propertyName)
		{
			// This class adds no default values of its own.
			return LoggingOptions.GetDefaultValue(propertyName);
		}
		/// <summary>
		/// Returns the default value for a given property.  Returns the default of type T for properties without default values.
		/// </summary>
		public static T GetDefaultValue<T>(string propertyName)
		{
			object value = LoggingOptions2008.GetDefaultValue(propertyName);
			// A missing default becomes default(T); for example, GetDefaultValue<int> for a
			// property with no default returns 0 instead of failing on the cast.
			return value == null ? default(T) : (T)value;
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			string schemaLocalName = this.GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", schemaLocalName);
			this.GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
			// Child content is decided by the inherited check, which is true whenever any provider
			// is selected.
			if (!this.HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			this.GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
		}
		protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
			// Providers are written first, then the Properties items, both at the child indent
			// given by the caller. Two providers and one property produce three child elements in
			// that order.
			bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
			if (this.SelectedLogProviders.Count > 0)
			{
				hasChildren = true;
				foreach (SelectedLogProvider logProvider in this.SelectedLogProviders)
					logProvider.GetBimlFragment(builder, indentCount, false);
			}
			if (this.Properties.Count > 0)
			{
				hasChildren = true;
				// The typed foreach casts each item to DtsProperty, so an item of any other type
				// would throw InvalidCastException.
				foreach (DtsProperty property in this.Properties)
					property.GetBimlFragment(builder, indentCount, false);
			}
			return hasChildren;
		}
	}
	#endregion
}
