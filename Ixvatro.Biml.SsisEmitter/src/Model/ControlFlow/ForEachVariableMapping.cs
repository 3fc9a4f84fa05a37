/*
 * Abstract base for a for-each variable mapping node. Its factory picks a 2008 or 2012 concrete
 * subtype from the Context's SsisVersion. The base class supplies schema naming, parent-property
 * lookup, structural comparison and markup emission for those subtypes. Every Duplicate overload
 * and DuplicateHusk here throws NotSupportedException, so copying works only through an override
 * on a concrete subtype. GetBimlFragment writes the element name from GetSchemaLocalName, then the
 * attributes, then either a self-closing tag or nested children one indent level deeper.
 */
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	using System.ComponentModel;
	using System.Xml.Linq;
	using Ixvatro;
	using Ixvatro.Biml.SsisEmitter.IR;
	using Ixvatro.Biml.SsisEmitter.Model;
	using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
	using Ixvatro.Flow.FlowFramework.Model;
	using Ixvatro.Languages.Biml.Platform;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	public abstract class ForEachVariableMapping : PropertyProvider, Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow.IForEachVariableMapping
	{

		#region Factory Method
		/// <summary>
		/// The XElement is not read: the subtype is chosen from context alone, so this overload
		/// behaves exactly like the two-argument one.
		/// </summary>
		public static new IForEachVariableMapping CreateForEachVariableMapping(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, object context, XElement element)
		{
			return CreateForEachVariableMapping(parentItem, context);
		}

		public static new IForEachVariableMapping CreateForEachVariableMapping(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, object context)
		{
			var bimlContext = context as Context;
			// The as-cast gives null for a wrong type, so this check must come before bimlContext
			// is used. A null or foreign context raises ArgumentException that names its type, or
			// "Null".
			if (!(context is Context))
				throw new System.ArgumentException(string.Format("{0} is an invalid context. Expected {1}", (context != null) ? context.GetType().FullName : "Null", typeof(Context).FullName), "context");

			// Any version ordered below Ssis2012 gets the 2008 form. Ssis2012 and every later
			// value fall through to the 2012 constructor.
			if(bimlContext.SsisVersion < SsisVersion.Ssis2012)
				return new ForEachVariableMapping2008(parentItem);
		
			return new ForEachVariableMapping2012(parentItem);
		}
		#endregion

		#region Constructor
		protected ForEachVariableMapping(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}


		/// <summary>
		/// Adds one default, Description as an empty string, whatever ssisVersion is passed.
		/// </summary>
		protected void PopulateDefaultValues(Ixvatro.Languages.Biml.Platform.SsisVersion ssisVersion)
		{
			DefaultValues.Add("Description", string.Empty);
		}
		#endregion

		#region InitializeAstNode
		private void InitializeAstNode()
		{
		}
		#endregion

		public override string GetSchemaLocalName()
		{
			// When the node sits in a parent's ForEachVariableMappings collection, it is named
			// with the DTS prefix. In any other property, the base name is used.
			if (XmlMapping.PropertyName == "ForEachVariableMappings")
				return "DTS:ForEachVariableMapping";
			return base.GetSchemaLocalName();
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries()
		{
			// Binding for this node is limited to its own ScopeBoundary, returned as a one-item
			// list.
			return new List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> { ScopeBoundary };
		}

		#region Advanced
		
		#region Duplicate

		/// <summary>
		/// The abstract type cannot make its own copy. A concrete subtype without its own Duplicate
		/// override ends up here and throws.
		/// </summary>
		public override IFrameworkItem Duplicate()
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		#endregion

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The base copy happens first. The check after it rejects a null target or one that is
			// not a ForEachVariableMapping.
			base.DuplicateInto(targetItem, duplicateMapping);

			if (targetItem == null || !typeof(ForEachVariableMapping).IsAssignableFrom(targetItem.GetType()))
			{
				throw new System.ArgumentException("Provided target node is not of the correct type.");
			}
		}

		#endregion

		#endregion

		#region Advanced


		/// <summary>
		/// Returns an unpopulated duplicate (husk) of the current object.
		/// </summary>
		/// <param name="parentItem">The parent object to assign to the newly-created husk.</param>
		/// <returns>An instance of duplicate of the object.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		#endregion

		#endregion

		#region Advanced

		#region XmlParsePath

		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			if (input.IndexOf("/", StringComparison.Ordinal) >= 0)
			{
			}

			// Every input, with or without a slash, is resolved by PropertyProvider's lookup.
			return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
		{
			List<System.Reflection.PropertyInfo> parentPropertyInfos = new List<System.Reflection.PropertyInfo>();

			// Lists the ForEachVariableMappings property of Container and of its 2008 and 2012
			// forms, the properties under which a mapping can be parented.
			parentPropertyInfos.Add(typeof(Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container).GetProperty("ForEachVariableMappings"));

			parentPropertyInfos.Add(typeof(Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2008).GetProperty("ForEachVariableMappings"));

			parentPropertyInfos.Add(typeof(Ixvatro.Biml.SsisEmitter.Model.ControlFlow.Container2012).GetProperty("ForEachVariableMappings"));

			return parentPropertyInfos;
		}
		#endregion

		#endregion
		#endregion

		#region Query Methods


		/// <summary>
		/// Anything that is not a ForEachVariableMapping, null included, is never structurally
		/// equal. Otherwise the typed overload decides.
		/// </summary>
		public override bool StructureEquals(object value)
		{
			ForEachVariableMapping other = value as ForEachVariableMapping;
			if (other == null)
			{
				return false;
			}
			return StructureEquals(other);
		}

		private bool StructureEquals(ForEachVariableMapping value)
		{
			// This type has no fields of its own to compare, so the result is exactly the base
			// comparison.
			if (!base.StructureEquals(value))
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Overridden properties

		/// <summary>
		/// Hidden with new so that static lookups on this type return its own name. The instance
		/// FriendlyTypeName forwards here.
		/// </summary>
		public static new string FriendlyTypeNameStatic
		{
			get
			{
				return "ForEachVariableMapping";
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public override string FriendlyTypeName
		{
			get
			{
				return FriendlyTypeNameStatic;
			}
		}
		#endregion


		#region Get Default Value of Properties

		public static new object GetDefaultValue(string propertyName)
		{
			
			// No type-level defaults are added here, so lookups go straight to PropertyProvider.
			return PropertyProvider.GetDefaultValue(propertyName);
		}

		public static new T GetDefaultValue<T>(string propertyName)
		{
			// A null default casts to null for reference types but throws for value types. A
			// default of another type throws InvalidCastException.
			return (T)GetDefaultValue(propertyName);
		}

		#endregion

		#region BimlFragment Methods

		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var nodeName = GetSchemaLocalName();

			// The opening tag is left unclosed so that attributes can be appended on the same
			// line.
			builder.Append(indentCount, "<{0}", nodeName);
			GetBimlAttributeFragment(builder);

			// The default namespace is declared only when the caller asks for it. Child elements
			// written by the Variable forms pass false.
			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

			// With no child nodes, the element self-closes, e.g. <DTS:ForEachVariableMapping ...
			// />. Otherwise children go one indent deeper, and the end tag is written at the
			// original indent.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", nodeName);
		}

		#endregion
		#endregion
		/// <summary>
		/// Explicit interface implementation that routes the interface call to the base notifier.
		/// </summary>
		void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			base.ForceNotifyPropertyChanged(propertyName);
		}
	}
}
