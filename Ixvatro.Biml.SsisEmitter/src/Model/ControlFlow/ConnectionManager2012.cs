/*
 * Models a connection manager node for the SQL Server 2012 target, which keeps its DTS settings in
 * its own Properties collection of DtsProperty items. The constructor builds that collection, sets
 * up the 2012 defaults, and names Password and ProxyPassword as override properties. When parsing,
 * each XML attribute becomes a DtsProperty. When emitting, non-override properties whose value
 * differs from the default become DTS: attributes, while override properties are written as child
 * elements. Duplication, equality, reference collection and the defined-node list all walk
 * Properties in collection order alongside the base state.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    public class ConnectionManager2012 : ConnectionManager
    {
        /// <summary>
        /// Backing store for Properties, assigned in InitializeAstNode. Properties has no setter,
        /// so callers change its contents, not the instance.
        /// </summary>
        private Ixvatro.Utility.Collections.VulcanCollection<DtsProperty> _properties;

        public ConnectionManager2012(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem)
        {
            // Runs first, so that _properties exists for the rest of construction.
            InitializeAstNode();
            // Version-specific default setup for SqlServer2012. GetBimlAttributeFragment later
            // checks DefaultValues to skip values that match a default.
            PopulateDefaultValues(Ixvatro.Languages.Biml.Platform.SsisVersion.SqlServer2012);
            PopulateOverrideProperties();
        }

        private void PopulateOverrideProperties()
        {
            // Names listed here are left out of the DTS: attribute list. GetBimlChildFragment
            // writes them as child elements instead.
            PropertiesToOverride.Add("Password");
            PropertiesToOverride.Add("ProxyPassword");
        }

        /// <summary>
        /// Binds DTS-namespace attributes and DTS Property elements to this collection of
        /// DtsProperty items.
        /// </summary>
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Default, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute, true)]
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}Property", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Default, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Element, true)]
        public override Ixvatro.Utility.Collections.VulcanCollection<DtsProperty> Properties
        {
            get
            {
                return _properties;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Resolves Properties here; every other name goes to the base lookup.
            if(propertyName == "Properties")
            {
                return this.Properties;
            }

            return base.GetPropertyValue(propertyName);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Properties change is handled here first, and the base notification then runs for
            // every property name.
            if(propertyName == "Properties")
            {
                _properties_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void _properties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Added or replacing items get XmlMapping.PropertyName set to Properties. Removals,
            // moves and resets leave items unchanged.
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach(DtsProperty newItem in e.NewItems)
                {
                    newItem.XmlMapping.PropertyName = "Properties";
                }
            }

            // The change is raised on this node first.
            VulcanOnCollectionPropertyChanged("Properties", e);

            // It is then forwarded to PropertyChangeNotificationTarget when one is set, with this
            // node as sender.
            if(PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void CopyFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences)
        {
            // Every call throws NotImplementedException, and MergeFrom does the same. Copies are
            // made through Duplicate.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void MergeFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        private void InitializeAstNode()
        {
            // The collection records this node as its ParentItem and Properties as its property
            // name.
            _properties = new Ixvatro.Utility.Collections.VulcanCollection<DtsProperty>{ParentItem = this, PropertyName = "Properties"};
        }

        public override Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> DefinedAstNodes()
        {
            // Builds a new collection on each call, with the base nodes first and then each
            // DtsProperty in order. A null _properties adds nothing.
            Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> childNodes = new Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
            childNodes.AddRange(base.DefinedAstNodes());

            if (_properties != null)
            {
                foreach (DtsProperty property in _properties)
                {
                    childNodes.Add(property);
                }
            }

            return childNodes;
        }

        public override System.Collections.Generic.IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries()
        {
            // Returns a new single-item list holding this node's ScopeBoundary.
            return new List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> { ScopeBoundary };
        }

        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate()
        {
            return Duplicate(ParentItem);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            // An empty mapping starts a fresh duplication.
            return Duplicate(parentItem, new Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>());
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping before anything reads it. The lookups of
            // duplicateMapping[this] below throw KeyNotFoundException if no entry was made.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check. A null target, or one not assignable to
            // ConnectionManager2012, then gets ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !typeof(ConnectionManager2012).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            ConnectionManager2012 targetTypedItem = (ConnectionManager2012)targetItem;

            // Each source property's copy must already be in duplicateMapping. It is appended to
            // the target's Properties in source order, then filled through that property's own
            // DuplicateInto.
            foreach(DtsProperty property in Properties)
            {
                Ixvatro.Flow.FlowFramework.Model.IFrameworkItem _propertyDuplicate = duplicateMapping[property];

                targetTypedItem.Properties.Add((DtsProperty)_propertyDuplicate);

                property.DuplicateInto(_propertyDuplicate, duplicateMapping);
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            return new ConnectionManager2012(parentItem)
            {
                XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName }
            };
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only the bare path "Properties", with no "/" in it, resolves to this class's
            // Properties. "Properties/Name" or any other input goes to ConnectionManager.
            if (input.IndexOf("/", System.StringComparison.Ordinal) < 0 && input == "Properties")
            {
                return typeof(ConnectionManager2012).GetProperty("Properties");
            }

            return ConnectionManager.GetReflectionInfoFromXmlParsePath(input);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // Always returns an empty list.
            List<System.Reflection.PropertyInfo> properties = new List<System.Reflection.PropertyInfo>();

            return properties;
        }

        public override bool StructureEquals(object value)
        {
            ConnectionManager2012 node = value as ConnectionManager2012;

            // A null argument, or one that is not a ConnectionManager2012, gives false.
            return (object.ReferenceEquals(node, null) != true) ? StructureEquals(node) : false;
        }

        private bool StructureEquals(ConnectionManager2012 value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            // Lists of different length are unequal without comparing any items.
            if(Properties.Count != value.Properties.Count)
            {
                return false;
            }

            for(int index = 0; index < Properties.Count; index++)
            {
                // Items are paired by index. Where the != test finds a difference, a null item on
                // this side or a failed StructureEquals makes the nodes unequal. Order therefore
                // matters: [A,B] against [B,A] needs A to match B structurally.
                if(Properties[index] != value.Properties[index])
                {
                    if(Properties[index] == null || !Properties[index].StructureEquals(value.Properties[index]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static string FriendlyTypeNameStatic 
        {
            get { return "ConnectionManager2012"; } 
        }

        [System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName 
        {
            get { return FriendlyTypeNameStatic; } 
        }

        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // Base references come first, then each DtsProperty's referenced items in collection
            // order.
            List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> referencedItems = new List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>>();
            referencedItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            foreach (DtsProperty property in Properties)
            {
                referencedItems.AddRange(property.GetAllItemsReferencedByDefinedSuccessors());
            }

            return referencedItems;
        }

        /// <summary>
        /// Every attribute on the element becomes one DtsProperty appended to Properties. It is
        /// named by the attribute's local name, without its namespace, so DTS:Foo="1" yields Name
        /// Foo and Value 1. Existing entries are kept, and a name already present is added again
        /// rather than replaced.
        /// </summary>
        protected override void ParseNameValueMapping(System.Xml.Linq.XElement element)
        {
            foreach (System.Xml.Linq.XAttribute attribute in element.Attributes())
            {
                DtsProperty p = new DtsProperty(this);
                p.Name = attribute.Name.LocalName;

                p.Value = attribute.Value.ToString();

                Properties.Add(p);
            }
        }

        public static object GetDefaultValue(string propertyName)
        {
            return ConnectionManager.GetDefaultValue(propertyName);
        }

        public static T GetDefaultValue<T>(string propertyName)
        {
            // The cast throws if the stored default is not a T, or if it is null and T is a
            // non-nullable value type.
            return (T)GetDefaultValue(propertyName);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", elementName);

            // Base attributes and this class's DTS: attributes both land inside the opening tag.
            GetBimlAttributeFragment(builder);

            if(includeDefaultNamespace)
            {
                // The namespace declaration is added only when the caller sets
                // includeDefaultNamespace.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            // Without child nodes the element self-closes and no closing tag is written.
            if(HasAnyBimlChildNodes() == false)
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");

            // Children are indented one level deeper than this element.
            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", elementName);
        }

        protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
        {
            // Base attributes are written first, then the DTS: ones in collection order. Null
            // entries are skipped.
            base.GetBimlAttributeFragment(builder);

            foreach(DtsProperty dtsProperty in Properties)
            {
                // Only emit properties we haven't already explicitly overriden
                if (dtsProperty != null && !PropertiesToOverride.Contains(dtsProperty.Name))
                {
                    string dtsPropertyDefaultValue;

                    // A property is written unless a default exists for its name and equals the
                    // string form of its value. If DefaultValues maps P to "0", a value of 0 is
                    // skipped and 30 is written. With DefaultValues null or empty, every
                    // non-override property is written.
                    if ((DefaultValues == null || DefaultValues.Count == 0 || !DefaultValues.TryGetValue(dtsProperty.Name, out dtsPropertyDefaultValue)) || dtsPropertyDefaultValue != dtsProperty.Value.ToString())
                    {
                        // The value is escaped for a double-quoted attribute, and the name goes
                        // out as-is after the DTS: prefix.
                        builder.Append(" DTS:{0}=\"{1}\"", dtsProperty.Name, Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(dtsProperty.Value));
                    }
                }
            }
        }

        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
        {
            // The return value comes from the base call alone, so writing the override elements
            // below does not change it.
            bool hasChild = base.GetBimlChildFragment(builder, indentCount);

            foreach(DtsProperty dtsProperty in Properties)
            {
                // Only names in PropertiesToOverride, such as Password and ProxyPassword, become
                // child elements here, each emitted without a namespace. The same entries were
                // kept out of the attribute list.
                if (PropertiesToOverride.Contains(dtsProperty.Name))
                {
                    dtsProperty.GetBimlFragment(builder, indentCount, false);
                }
            }

            return hasChild;
        }
    }
}
#pragma warning restore 1591
