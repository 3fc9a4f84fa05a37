/*
 * Variable form chosen for versions below Ssis2012. It stores no fields of its own and writes its
 * inherited Properties collection as nested child elements rather than attributes. Every Duplicate
 * overload funnels into Duplicate(parentItem, duplicateMapping), which has the symbol table fill
 * duplicateMapping and then copies state into the mapped node through DuplicateInto. It registers
 * no parent properties, and its equality and default values are those of Variable.
 */
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	using System.ComponentModel;
	using Ixvatro;
	using Ixvatro.Flow.FlowFramework.Model;
	using Ixvatro.Biml.SsisEmitter.Model;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class Variable2008 : Variable
	{

		public Variable2008(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem)
		{
			InitializeAstNode();
		}

		private void InitializeAstNode()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries()
		{
			// Binding is limited to this node's own ScopeBoundary.
			return new List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> { ScopeBoundary };
		}

		#region Advanced Members
		
		#region Duplicate

		/// <summary>
		/// With no arguments, the copy keeps the current parent.
		/// </summary>
		public override IFrameworkItem Duplicate()
		{
			return Duplicate(ParentItem);
		}

		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// Passes the caller's dictionary through, so this copy joins a larger duplication that
			// fills the same mapping.
			return Duplicate(ParentItem, duplicateMapping);
		}

		#endregion

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			// A fresh empty dictionary makes this copy stand alone.
			return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}
		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The lookups of duplicateMapping[this] that follow throw KeyNotFoundException unless
			// this call has put an entry for this node in the dictionary, so it must run first.
			Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// Variable's copying runs first. This type has no fields of its own, so afterwards it
			// only checks that the target is a Variable2008.
			base.DuplicateInto(targetItem, duplicateMapping);

			if (targetItem == null || !typeof(Variable2008).IsAssignableFrom(targetItem.GetType()))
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
			// Builds an empty instance under parentItem that carries over only the XmlMapping
			// property and element names. DuplicateInto fills in the rest.
			return new Variable2008(parentItem)
				       {
					       XmlMapping =
						       {
							       PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName
						       }
				       };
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

			// All paths, with or without a slash, resolve through Variable's lookup.
			return Variable.GetReflectionInfoFromXmlParsePath(input);
		}


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
		{
			// Returns an empty list because no parent property is registered for this type.
			List<System.Reflection.PropertyInfo> parentPropertyInfos = new List<System.Reflection.PropertyInfo>();
			

			return parentPropertyInfos;
		}

		#endregion
		#endregion
		#endregion

		#region Query Methods


		/// <summary>
		/// Non-Variable2008 values, null included, compare unequal. Otherwise the result is
		/// Variable's structural comparison.
		/// </summary>
		public override bool StructureEquals(object value)
		{
			Variable2008 other = value as Variable2008;
			if (other == null)
			{
				return false;
			}
			return StructureEquals(other);
		}

		private bool StructureEquals(Variable2008 value)
		{
			if (!base.StructureEquals(value))
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Overridden properties

		/// <summary>
		/// Static name used by the instance FriendlyTypeName below.
		/// </summary>
		public static new string FriendlyTypeNameStatic
		{
			get
			{
				return "Variable2008";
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
			
			// Defaults are those of Variable; this type adds none.
			return Variable.GetDefaultValue(propertyName);
		}

		public static new T GetDefaultValue<T>(string propertyName)
		{
			// Unboxes or casts the stored default. A mismatched type throws InvalidCastException.
			return (T)GetDefaultValue(propertyName);
		}

		#endregion

		#region BimlFragment Methods

		#region Advanced


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var nodeName = GetSchemaLocalName();

			builder.Append(indentCount, "<{0}", nodeName);
			GetBimlAttributeFragment(builder);

			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

			// Self-closes when HasAnyBimlChildNodes reports none. Otherwise children are nested
			// one indent deeper and closed at the original indent.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", nodeName);
		}

		protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
		{
			// Base children are written first. Then every DtsProperty becomes its own element at
			// the same indent, whether or not the base wrote anything. The flag turns true as soon
			// as Properties is non-empty, so two properties and no base children give two elements
			// and true.
			var hasChildren = base.GetBimlChildFragment(builder, indentCount);
			if (this.Properties.Count > 0)
			{
				hasChildren = true;

				foreach (DtsProperty item in this.Properties)
				{
					item.GetBimlFragment(builder, indentCount, false);
				}
			}

			return hasChildren;
		}

		#endregion

		#endregion
	}
}
