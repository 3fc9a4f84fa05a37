/*
 * Models a control-flow package variable that owns a collection of DtsProperty items bound to the
 * DTS XML namespace, and writes them out as DTS-prefixed attributes of its Biml element. The
 * collection is created in the constructor and tags each added item with the "Properties" name
 * before raising change notifications for itself and any registered
 * PropertyChangeNotificationTarget. ParseNameValueMapping turns XML attributes into properties,
 * while DefinedAstNodes, DuplicateInto, StructureEquals and
 * GetAllItemsReferencedByDefinedSuccessors extend the base behaviour to include the collection.
 * CopyFrom and MergeFrom throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml.Linq;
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
	public class PackageVariable2012 : PackageVariable
	{
		#region Member Variables

		/// <summary>
		/// Holds the owned DtsProperty items; the only assignment shown is in InitializeAstNode,
		/// called from the constructor.
		/// </summary>
		private VulcanCollection<DtsProperty> _properties; // We create the member variable in the constructor so that we can use null to indicate that the node hasn't been initialized.

		#endregion Member Variables

		#region Constructor

		/// <summary />
		public PackageVariable2012(IFrameworkItem parentItem)
			: base(parentItem)
		{
			InitializeAstNode();
		}

		#endregion Constructor

		#region Shredding

		/// <summary />
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}", PropertyRole.Owned)]
		public override VulcanCollection<DtsProperty> Properties => _properties;

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			// The name is matched exactly and case-sensitively, and any other name is resolved by
			// the base.
			if (propertyName == "Properties") return Properties;
			return base.GetPropertyValue(propertyName);
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
		{
			// The local handler runs first and the base notification is raised afterwards for
			// every property name, including "Properties".
			if (propertyName == "Properties") _properties_CollectionChanged(sender, e);
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

		private void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Replace carry new items to tag; Remove, Move and Reset skip the loop
			// but still raise both notifications below.
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
			{
				foreach (var item in e.NewItems)
				{
					((IXObjectMappingProvider)(IFrameworkItem)item).XmlMapping.PropertyName = "Properties";
				}
			}

			// The change is raised on this node, then forwarded to the notification target only
			// when one is set.
			VulcanOnCollectionPropertyChanged("Properties", e);

			if (PropertyChangeNotificationTarget != null)
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
			}
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
		}

		private void InitializeAstNode()
		{
            // The collection records this node as its parent and "Properties" as its property
            // name, linking items added to it back to their owner.
            _properties = new VulcanCollection<DtsProperty>() { ParentItem = this, PropertyName = "Properties" }; 

		}
		#endregion Shredding
		#region Overrides

		/// <summary />
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			var definedNodes = new VulcanCollection<IFrameworkItem>();

			// Base nodes come first, followed by the properties in collection order.
			definedNodes.AddRange(base.DefinedAstNodes());

			if (_properties != null)
			{
				foreach (var dtsProperty in _properties)
				{
					definedNodes.Add(dtsProperty);
				}
			}

			return definedNodes;
		}

		/// <summary />
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			List<IScopeBoundary> scopeBoundaries = new List<IScopeBoundary>();

			var scopeBoundary = ScopeBoundary;
			scopeBoundaries.Add(scopeBoundary);

			return scopeBoundaries;
		}

		#region Clone

		/// <summary />
		public override IFrameworkItem Duplicate()
		{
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
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			if (targetItem == null || !typeof(PackageVariable2012).IsAssignableFrom(targetItem.GetType())) throw new ArgumentException("Provided target node is not of the correct type.");

			var duplicateObject = (PackageVariable2012)targetItem;
			// Each duplicate property is looked up in the mapping built earlier, appended to the
			// target in the original order, and only then filled through DuplicateInto.
			foreach (var origObject in Properties)
			{
				var duplicateItem = duplicateMapping[origObject];

				duplicateObject.Properties.Add((DtsProperty)duplicateItem);
				origObject.DuplicateInto(duplicateItem, duplicateMapping);
			}
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			return new PackageVariable2012(parentItem)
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
			// Only the exact, slash-free input "Properties" resolves here; a path such as
			// "Properties/Name" or any other input is passed to the base lookup.
			if (slashIndex < 0)
			{
				if (input == "Properties")
				{
					return typeof(PackageVariable2012).GetProperty("Properties");
				}
			}

			return PackageVariable.GetReflectionInfoFromXmlParsePath(input);
		}

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			return new List<PropertyInfo>();
		}

		#endregion Reflection

		#region StructureEquals

		/// <summary />
		public override bool StructureEquals(object value)
		{
			// A null argument or an object of another type compares as not equal.
			var astValue = value as PackageVariable2012;
			return astValue != null && StructureEquals(astValue);
		}

		private bool StructureEquals(PackageVariable2012 value)
		{
			if (!base.StructureEquals(value)) return false;
			// Properties are compared by position, so the same items in a different order compare
			// as unequal.
			if (Properties.Count != value.Properties.Count) return false;
			for (var i = 0; i < Properties.Count; i++)
			{
				// Identical references, including two nulls, are treated as equal; a null here
				// against a non-null item fails, and otherwise the item's own StructureEquals
				// decides.
				if (Properties[i] == value.Properties[i]) continue;
				if (Properties[i] == null || !Properties[i].StructureEquals(value.Properties[i])) return false;
			}

			return true;
		}

		#endregion StructureEquals

		#region FriendlyTypeName

		/// <summary />
		public static string FriendlyTypeNameStatic => "PackageVariable2012";

		/// <summary />
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string FriendlyTypeName => FriendlyTypeNameStatic;

		#endregion FriendlyTypeName

		#region ReferenceResolution
		/// <summary />
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			var priorReferences = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

			// References gathered by the base come first, followed by those of each property in
			// collection order.
			priorReferences.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

			foreach (var dtsProperty in Properties)
			{
				priorReferences.AddRange(dtsProperty.GetAllItemsReferencedByDefinedSuccessors());
			}

			return priorReferences;
		}
		#endregion ReferenceResolution

		/// <summary />
		protected override void ParseNameValueMapping(XElement element)
		{
			// Each attribute of the element becomes one DtsProperty owned by this node, keeping
			// only its local name, so an attribute written as a:X="1" yields Name "X" and Value
			// "1"; the new properties are appended to any already present.
			foreach (XAttribute attribute in element.Attributes())
			{
				var p = new DtsProperty(this);
				p.Name = attribute.Name.LocalName;
				p.Value = attribute.Value.ToString();

				this.Properties.Add(p);
			}
		}

        #endregion Overrides

        #region DefaultValues

        /// <summary />
        public new static object GetDefaultValue(string propertyName)
		{
			// Defaults are not overridden at this level and come straight from PackageVariable.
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

		/// <inheritdoc cref="PackageObject.GetBimlFragment(StringBuilder, int, bool)" />
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(StringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var nodeName = GetSchemaLocalName();

			builder.Append(indentCount, "<{0}", nodeName);

			// Attributes are written before the namespace attribute and before the element is
			// closed, so the DTS property attributes stay inside the opening tag.
			GetBimlAttributeFragment(builder);

			if (includeDefaultNamespace) builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

			// Because properties are written as attributes, a variable whose only content is
			// properties can still produce a self-closing element.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}

			builder.AppendLine(">");

			// Children are written one level deeper, and the closing tag returns to the original
			// indent.
			GetBimlChildFragment(builder, indentCount + 1);

			builder.AppendLine(indentCount, "</{0}>", nodeName);
		}

		/// <inheritdoc cref="PackageObject.GetBimlAttributeFragment(StringBuilder)" />
		protected override void GetBimlAttributeFragment(StringBuilder builder)
		{
			// Base attributes come first, then one attribute per property in collection order.
			base.GetBimlAttributeFragment(builder);

			foreach (var dtsProperty in Properties)
			{
				if (dtsProperty != null) 
	            {
                    // A property named X with value 1 produces the text DTS:X="1", with the value
                    // passed through UnencodedXml.EscapeXmlAttribute first.
                    builder.Append(" DTS:{0}=\"{1}\"", dtsProperty.Name, UnencodedXml.EscapeXmlAttribute(dtsProperty.Value));
	            }
			}
		}
	}
}
