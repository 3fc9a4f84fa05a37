/*
 * Models a control-flow package variable that keeps no properties of its own beyond what
 * PackageVariable provides, and writes it back out as Biml markup. The four Duplicate overloads
 * funnel into one that has SymbolTable build the source-to-duplicate map and then lets
 * DuplicateInto fill the copy, while DuplicateHusk makes the empty shell. Markup comes from
 * GetBimlFragment, which writes the element and, only when HasAnyBimlChildNodes reports content,
 * calls GetBimlChildFragment to write the inherited Properties as nested elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using SymbolTable = Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable;
using StringBuilder = Ixvatro.Utility.Common.CulturedStringBuilder;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Tuples;
using System.Reflection;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	/// <summary>
	/// A Variable of an SSIS Control Flow along with the enclosed tasks and visible properties.
	/// </summary>
	public class PackageVariable2008 : PackageVariable
	{
		#region Constructor

		/// <summary />
		public PackageVariable2008(IFrameworkItem parentItem)
			: base(parentItem)
		{
			InitializeAstNode();
		}

		private void InitializeAstNode()
		{
		}

		#endregion Constructor

		#region Overrides

		/// <summary />
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// A new single-entry list holding this node's ScopeBoundary is built on every call, so
			// callers may change it without affecting the node.
			List<IScopeBoundary> scopeBoundaries = new List<IScopeBoundary>();

			var scopeBoundary = ScopeBoundary;
			scopeBoundaries.Add(scopeBoundary);

			return scopeBoundaries;
		}

		#region Clone

		/// <summary />
		public override IFrameworkItem Duplicate()
		{
			// The parameterless and mapping-only overloads keep the current ParentItem, and the
			// parent-only overload starts from an empty mapping; every path ends in the
			// two-argument overload.
			return Duplicate(ParentItem);
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return Duplicate(ParentItem, duplicateMapping);
		}

		/// <summary />
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// After this call the mapping must contain an entry for this node, because the
			// indexers below throw KeyNotFoundException if it does not.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			// The check runs after the base copy, rejecting a null target or one that is neither
			// this type nor derived from it with ArgumentException.
			if (targetItem == null || !typeof(PackageVariable2008).IsAssignableFrom(targetItem.GetType())) throw new ArgumentException("Provided target node is not of the correct type.");
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Only the XmlMapping property and element names are carried over into the empty
			// shell; its content is filled in later through DuplicateInto.
			return new PackageVariable2008(parentItem)
			{
				XmlMapping =
				{
					PropertyName = XmlMapping.PropertyName,
					XmlElementName = XmlMapping.XmlElementName
				}
			};
		}

		#endregion Clone

		#region Reflection

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			int slashIndex = input.IndexOf("/", StringComparison.Ordinal);

			// No parse paths are resolved at this level, so every input goes to the base lookup.
			return PackageVariable.GetReflectionInfoFromXmlParsePath(input);
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// A new empty list is returned on every call, so this type names no parent properties.
			return new List<PropertyInfo>();
		}

		#endregion Reflection

		#region StructureEquals

		/// <summary />
		public override bool StructureEquals(object value)
		{
			var astValue = value as PackageVariable2008;
			// A null argument or an object of another type compares as not equal without reaching
			// the typed overload.
			return astValue != null && StructureEquals(astValue);
		}

		private bool StructureEquals(PackageVariable2008 value)
		{
			// No fields are added at this level, so structural equality is decided entirely by the
			// base comparison.
			if (!base.StructureEquals(value)) return false;
			return true;
		}

		#endregion StructureEquals

		#region FriendlyTypeName

		/// <summary />
		public static string FriendlyTypeNameStatic => "PackageVariable2008";

		/// <summary />
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName => FriendlyTypeNameStatic;

		#endregion FriendlyTypeName

		#endregion Overrides

		#region DefaultValues

		/// <summary />
		public new static object GetDefaultValue(string propertyName)
		{
			return PackageVariable.GetDefaultValue(propertyName);
		}

		/// <summary />
		public new static T GetDefaultValue<T>(string propertyName)
		{
			// The boxed default is cast to T, which throws InvalidCastException on a type mismatch
			// and NullReferenceException when a null default is unboxed to a value type.
			return (T)GetDefaultValue(propertyName);
		}

		#endregion DefaultValues

		/// <inheritdoc cref="PackageObject.GetBimlFragment(StringBuilder, int, bool)"/>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(StringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var nodeName = GetSchemaLocalName();

			// For example, with no child nodes this writes the indented "<name", its attributes
			// and then " />", giving one self-closing line.
			builder.Append(indentCount, "<{0}", nodeName);

			GetBimlAttributeFragment(builder);

			// The namespace is written only when the caller asks for it; nested fragments are
			// written with false so it appears once, on the outermost element.
			if (includeDefaultNamespace) builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}

			builder.AppendLine(">");

			// Children are written one level deeper, and the closing tag goes back to the original
			// indent so it lines up with the opening tag.
			GetBimlChildFragment(builder, indentCount + 1);

			builder.AppendLine(indentCount, "</{0}>", nodeName);
		}

		/// <inheritdoc cref="PackageObject.GetBimlChildFragment(StringBuilder, int)"/>
		protected override bool GetBimlChildFragment(StringBuilder builder, int indentCount)
		{
			// The result is true if either the base or the Properties loop wrote anything, so the
			// base result is kept rather than overwritten.
			var hasChildren = base.GetBimlChildFragment(builder, indentCount);

			if (Properties.Count > 0)
			{
				hasChildren = true;
				foreach (var dtsProperty in Properties) 
	            {
                    // Each property is written at the indent already raised by the caller and
                    // without the namespace attribute.
                    dtsProperty.GetBimlFragment(builder, indentCount, false);
				}
			}

			return hasChildren;
		}

	}
}
