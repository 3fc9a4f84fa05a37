/*
 * Models a configuration node whose settings are held as an ordered collection of DtsProperty
 * name/value items. Parsing turns every attribute of the source element into one DtsProperty. Biml
 * emission writes them back as DTS-prefixed attributes, leaving out those whose value matches an
 * entry in DefaultValues. Changes to the collection pass through NotifyCollectionPropertyChanged,
 * which stamps new items with the Properties mapping before raising change events. Deep copies
 * first build a source-to-duplicate map through the symbol table and then fill each duplicate with
 * DuplicateInto, while copying and merging throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;

using Ixvatro.Utility.Collections;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    public class Configuration2012 : Configuration
    {
        #region Constructor
        /// <summary>
        /// Builds the Properties collection before populating defaults, so the collection exists by
        /// the time PopulateDefaultValues runs with SsisVersion.Ssis10.
        /// </summary>
        public Configuration2012(IFrameworkItem parentItem) : base(parentItem)
        {
            InitializeAstNode();
            PopulateDefaultValues(Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis10);
        }
        #endregion
        #region Member Variables

        /// <summary>
        /// Created in InitializeAstNode and not reassigned in this class; the Properties getter
        /// exposes this same instance, so callers change it in place.
        /// </summary>
        VulcanCollection<DtsProperty> _properties;

        #endregion
        #region Collection Properties

        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}", PropertyRole.None, SchemaType.Singleton, caseSensitive: true)]
        public override VulcanCollection<DtsProperty> Properties { get { return _properties; } }

        #endregion

        #region Collection Change and Data Population

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only Properties is answered here; every other name is resolved by Configuration.
            switch (propertyName)
            {
                case "Properties":
                    return Properties;
            }

            return base.GetPropertyValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The local handler runs before the base notification, so new items already carry
            // their Properties mapping when base-level handling sees the change.
            switch (propertyName)
            {
                case "Properties": Properties_CollectionChanged(sender, e); break;
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        void Properties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace carry items to stamp; Remove, Move and Reset events skip the
            // loop but are still raised and forwarded below.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem newItem in e.NewItems)
                {
                    // Gives each incoming item the same mapping name that InitializeAstNode gives
                    // the collection itself.
                    newItem.XmlMapping.PropertyName = "Properties";
                }
            }
            VulcanOnCollectionPropertyChanged("Properties", e);
            // Forwarding is optional: with no notification target the change is only raised
            // locally.
            if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
        }

        #endregion

        #region Forbidden API

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        #endregion

        private void InitializeAstNode()
        {
            // Sets the owner and property name on the collection itself; DefinedAstNodes,
            // DuplicateInto, equality and emission all read this one instance.
            _properties = new VulcanCollection<DtsProperty> { ParentItem = this, PropertyName = "Properties" };
        }

        #region Framework Plumbing

        public override VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> DefinedAstNodes()
        {
            // Base nodes come first, then each DtsProperty in collection order.
            var nodes = new VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());
            // _properties is assigned in the constructor body, after the base constructor has run,
            // so a call made before that point finds it null and returns only the base nodes.
            if (_properties != null)
            {
                foreach (var item in _properties) nodes.Add(item);
            }
            return nodes;
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Returns a fresh one-element list holding only this node's ScopeBoundary.
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        public override IFrameworkItem Duplicate()
        {
            // The parameterless and mapping-only overloads reuse the current ParentItem, so the
            // copy is placed under the same parent as the source.
            return Duplicate(ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Create a duplicate instance of this instance and everything below it in the structural hierarchy.
        /// </summary>
        /// <returns>A deep copy of this instance.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A fresh mapping per top-level call keeps duplicates from an earlier duplication from
            // being reused.
            var duplicateMapping = new Dictionary<IFrameworkItem, IFrameworkItem>();
            return Duplicate(parentItem, duplicateMapping);
        }

        /// <summary>
        /// Create a duplicate instance of this instance and everything below it in the structural hierarchy.
        /// </summary>
        /// <returns>A deep copy of this instance.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The symbol table fills duplicateMapping with a new instance for this node and its
            // descendants; DuplicateInto then looks each one up, so this call must come first.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Copy this instance and everything below it in the structural hierarchy into an existing instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Null targets and targets that are not a Configuration2012 or subclass are rejected
            // with ArgumentException.
            if (targetItem == null || !typeof(Configuration2012).IsAssignableFrom(targetItem.GetType())) throw new ArgumentException("Provided target node is not of the correct type.");
            var duplicateTarget = (Configuration2012)targetItem;

            foreach (var item in this.Properties)
            {
                // Each property must already have an entry in duplicateMapping from the
                // symbol-table step in Duplicate, or the indexer throws KeyNotFoundException. The
                // duplicate is added to the target before its own contents are filled in, which
                // keeps source order.
                var duplicateItem = duplicateMapping[item];
                duplicateTarget.Properties.Add((DtsProperty)duplicateItem);
                item.DuplicateInto(duplicateItem, duplicateMapping);
            }
        }

        /// <summary>
        /// Create a partial or husked copy of this instance.  This facilitates incremental parsing and serialization.
        /// </summary>
        /// <param name="parentItem">The intended parent of this instance.</param>
        /// <returns>A husked copy of this instance.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names are carried over; Properties start empty and the
            // constructor's defaults apply, so the husk holds no copied settings.
            return new Configuration2012(parentItem)
            {
                XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName },
            };
        }

        #region Parsing
        /// <summary>
        /// Obtains type and property definitions based on an Xml Parse Path.
        /// </summary>
        /// <param name="input">An Xml Parse Path</param>
        /// <returns>A reflection info target for the given Xml Parse Path</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only slash-free paths are matched here; paths with a slash and unmatched names go to
            // Configuration. For example, "Properties" returns this class's Properties
            // PropertyInfo.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                switch (input)
                {
                    case "Properties": return typeof(Configuration2012).GetProperty("Properties");
                }
            }

            return Configuration.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Obtains the descendant properties on parent objects to which this object is potentially bound.
        /// </summary>
        /// <returns>Descendant properties on parent objects to which this object is potentially bound.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // Always returns a new empty list.
            return new List<System.Reflection.PropertyInfo>();
        }
        #endregion

        #region Object Equality

        public override bool StructureEquals(object value)
        {
            var target = value as Configuration2012;
            return target != null && StructureEquals(target);
        }

        private bool StructureEquals(Configuration2012 value)
        {
            if (!base.StructureEquals(value)) { return false; }
            // Properties are compared by position after the counts match, so the same items in a
            // different order make the nodes unequal.
            if (Properties.Count != value.Properties.Count) return false;
            for (var i = 0; i < Properties.Count; i++)
            {
                // The same reference, including both null, counts as equal; otherwise a null on
                // this side fails and anything else defers to DtsProperty.StructureEquals.
                if (Properties[i] != value.Properties[i])
                {
                    if (Properties[i] == null) return false;
                    if (!Properties[i].StructureEquals(value.Properties[i])) return false;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Hides the base static name so type-level lookups on Configuration2012 report this class;
        /// FriendlyTypeName returns it for instances.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get
            {
                return "Configuration2012";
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

        /// <summary>
        /// Returns all items referenced by defined successors.
        /// </summary>
        /// <returns>All items referenced by defined successors.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var tupleList = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            // Base references come first, then each property's, in collection order.
            tupleList.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (var item in Properties)
            {
                tupleList.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            return tupleList;
        }

        protected override void ParseNameValueMapping(System.Xml.Linq.XElement element)
        {
            // Each attribute becomes one appended DtsProperty keyed by its local name, so
            // namespaces are dropped: an attribute with local name X and value "5" becomes Name X,
            // Value "5". Existing items are not cleared, and two attributes sharing a local name
            // in different namespaces yield two entries.
            foreach (var attribute in element.Attributes())
            {
                var property = new DtsProperty(this);
                property.Name = attribute.Name.LocalName;
                property.Value = attribute.Value.ToString();
                Properties.Add(property);
            }
        }

        public static new object GetDefaultValue(string propertyName)
        {
            // No defaults of its own; every name goes to Configuration.
            return Configuration.GetDefaultValue(propertyName);
        }

        public static new T GetDefaultValue<T>(string propertyName)
        {
            // The cast throws InvalidCastException when the stored default is not a T, and
            // NullReferenceException when a null default is unboxed to a non-nullable value type.
            return (T)GetDefaultValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var localName = GetSchemaLocalName();
            // Writes the open tag at the given indent, then attributes and the optional default
            // namespace. With no child nodes the element self-closes; otherwise children go one
            // level deeper and the closing tag returns to the original indent, so indentCount 2
            // puts children at 3.
            builder.Append(indentCount, "<{0}", localName);
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", localName);
        }

        protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            foreach (var property in Properties)
            {
                if (property != null)
                {
                    string defaultValue;
                    // Null entries are skipped. A property is written unless DefaultValues holds
                    // its name with the same string: with a default of "0" for Foo, a Foo of "0"
                    // is omitted and a Foo of "1" is written as DTS:Foo="1". A null or empty
                    // DefaultValues writes every property, with the value passed through
                    // EscapeXmlAttribute.
                    if (DefaultValues == null || DefaultValues.Count == 0 || !DefaultValues.TryGetValue(property.Name, out defaultValue) || defaultValue != property.Value.ToString())
                    {
                        builder.Append(" DTS:{0}=\"{1}\"", property.Name, Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(property.Value));
                    }
                }
            }
        }
        #endregion
    }
}
