namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Flow.FlowFramework.Engine.Binding;
    using Flow.FlowFramework.Markup;
    using Flow.FlowFramework.Model;
    using Languages.Biml.Platform;
    using Languages.Biml.Semantics;
    using Model;
    using Model.Interfaces;
    using Model.Interfaces.ControlFlow;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Utility.Xml;
    using Xml = Ixvatro.Utility.Xml;

    /// <summary>
    /// Loop-variable mapping for the 2012 format. It owns a DtsProperty collection that is filled
    /// from the attributes of a name/value element and written back as DTS-prefixed attributes.
    /// </summary>
    public class ForEachVariableMapping2012
        : ForEachVariableMapping
    {
        #region Fields
        private VulcanCollection<DtsProperty> _properties;
        #endregion

        #region Constructors
        public ForEachVariableMapping2012(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection is created before defaults are populated, so it already exists for
            // anything the populate step or later calls reach.
            this.InitializeAstNode();
            this.PopulateDefaultValues(SsisVersion.Ssis2012);
        }

        #endregion

        #region Properties
        #region Collections
        /// <summary>
        /// The collection is bound as a child in the Dts XML namespace.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}", PropertyRole.Child)]
        public override VulcanCollection<DtsProperty> Properties
        {
            // Read-only. The collection instance is set once in InitializeAstNode and never
            // replaced, so callers change its contents, not the reference.
            get { return this._properties; }
        }
        #endregion

        #endregion

        #region Interface Implementations
        #region VulcanNotifyPropertyChanged

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Properties")
            {
                return this.Properties;
            }

            return base.GetPropertyValue(propertyName);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // The collection's own bookkeeping runs before the base handles the notification.
            if (propertyName == "Properties")
            {
                this._properties_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items that are added or replaced are tagged with the "Properties" property name, so
            // they serialize under this collection wherever they came from. Removals and resets
            // leave items untouched.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    item.XmlMapping.PropertyName = "Properties";
                }
            }

            // Local listeners hear about the change before the notification target does.
            this.VulcanOnCollectionPropertyChanged("Properties", e);

            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
            }
        }

        #endregion

        /// <inheritdoc />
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

        #endregion

        /// <summary>
        /// IDs properties of the class and instantiates any object class that may be required by them.
        /// </summary>
        private void InitializeAstNode()
        {
            // The collection records this node as its parent, along with its own property name.
            this._properties = new VulcanCollection<DtsProperty>
                                   {
                                       ParentItem = this,
                                       PropertyName = "Properties"
                                   };
        }

        /// <summary>
        /// Lists the AST nodes that are defined by collections in the provided node
        /// </summary>
        /// <returns>The set of AST nodes defined by this collection and its interior.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            var retVal = new VulcanCollection<IFrameworkItem>();

            // Base nodes come first, then the properties in collection order.
            retVal.AddRange(base.DefinedAstNodes());

            if (this._properties != null)
            {
                foreach (var item in this._properties)
                {
                    retVal.Add(item);
                }
            }

            return retVal;
        }

        /// <inheritdoc />
        /// <summary>Returns list of binding sources for this element.</summary>
        /// <returns>An enumerable of IScopeBoundary objects.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }

        /// <inheritdoc />
        /// <exception cref="T:System.NotSupportedException">
        ///     Trying to duplicate abstract class, non-abstract derived class
        ///     doesn't define Duplicate method.
        /// </exception>
        /// <summary>
        ///     Duplicate the current object, setting the parent of the new object to the current object's parent. This
        ///     method is equivalent to selecting an element in a visual designer, copying it to the clipboard, and pasting.
        /// </summary>
        /// <returns>The duplicated node.</returns>
        public override IFrameworkItem Duplicate()
        {
            return this.Duplicate(this.ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <inheritdoc />
        /// <summary>
        ///     Duplicate the current object and set the parent of the new object to the supplied parent. This method is
        ///     equivalent to selecting an element in a visual designer and copying it to the clipboard.
        /// </summary>
        /// <param name="parentItem">The parent of the duplicated node.</param>
        /// <returns>The duplicated node.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary>
        /// Performs an inplace replacement of duplicateMapping to the provided targetItem. This is done so that
        /// we can leverage an individual object's duplication without duplicating its children recursively
        /// </summary>
        /// <param name="targetItem">The destination object that parameters will be bound. This is usually an AstNodeName or an uninitialized duplication of the current node.</param>
        /// <param name="duplicateMapping"> </param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Accepts this type or a subclass only. A null target or any other node type raises
            // ArgumentException.
            if (targetItem is null || !typeof(ForEachVariableMapping2012).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            var target = (ForEachVariableMapping2012)targetItem;

            // Every property must already have its duplicate in duplicateMapping, or the indexer
            // throws KeyNotFoundException. Duplicates are appended in source order after anything
            // the target already holds, so an initially empty target lists them in the same order
            // StructureEquals compares.
            foreach (var item in this.Properties)
            {
                var duplicateChild = duplicateMapping[item];

                // The child is added to the target before its contents are copied, so it already
                // sits in the target's collection while its own DuplicateInto runs.
                target.Properties.Add((DtsProperty)duplicateChild);
                item.DuplicateInto(duplicateChild, duplicateMapping);
            }
        }

        /// <summary>
        /// Duplicates the current node without duplicating any attributes.
        /// </summary>
        /// <param name="parentItem">The parent item to assign to the new node.</param>
        /// <returns>An elemental node with the parent item set and AST defaults.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new ForEachVariableMapping2012(parentItem) { XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName } };
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only a single-segment path is matched here, and "Properties" resolves to the local
            // property. Any path containing '/' or any other name goes to the base. A null input
            // throws NullReferenceException at IndexOf.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                switch (input)
                {
                    case "Properties":
                        return typeof(ForEachVariableMapping2012).GetProperty("Properties");
                }
            }

            return ForEachVariableMapping.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>();
        }

        /// <inheritdoc />
        public override bool StructureEquals(object value)
        {
            // The type pattern rejects every other type, so a 2012 mapping never equals a 2008
            // mapping.
            if (!(value is ForEachVariableMapping2012 thatAstNode))
            {
                return false;
            }

            return this.StructureEquals(thatAstNode);
        }

        /// <summary>
        /// Compares the structure of the current node with the provided node instance.
        /// </summary>
        /// <param name="value">The node against which the current instance is compared.</param>
        /// <returns>True if the node structures are equivalent; false otherwise.</returns>
        private bool StructureEquals(ForEachVariableMapping2012 value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            // The comparison is order-sensitive, so [A, B] and [B, A] differ even though they hold
            // the same properties.
            if (this.Properties.Count != value.Properties.Count)
            {
                return false;
            }

            for (var i = 0; i < this.Properties.Count; ++i)
            {
                // Identical references, including two nulls, match without a deep comparison. A
                // null on this side against a non-null entry is a mismatch.
                if (this.Properties[i] != value.Properties[i])
                {
                    if (this.Properties[i] is null || !this.Properties[i].StructureEquals(value.Properties[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A user-friendly name for this particular version of the item that matches the documentation
        /// </summary>
        public new static string FriendlyTypeNameStatic 
        {
            get
            {
                return "ForEachVariableMapping2012";
            }
        }

        /// <inheritdoc />
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }

        /// <summary>
        /// Returns a list of the objects and the properties that are successor references.  This means that the underlying framework will
        /// check for those references to ensure that all of the items that need to be defined are there
        /// </summary>
        /// <returns>Tuple listing object, property name, and the reference item itself.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var retVal = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            // Base references come first, then those of each property in collection order.
            retVal.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            foreach (var item in this.Properties)
            {
                retVal.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }

            return retVal;
        }

        protected override void ParseNameValueMapping(XElement element)
        {
            // Each attribute becomes one DtsProperty, in document order. Only the local name is
            // kept, so DTS:Foo and Foo both yield a property named "Foo", and both are added.
            foreach (var attribute in element.Attributes())
            {
                var child = new DtsProperty(this);
                child.Name = attribute.Name.LocalName;
                child.Value = attribute.Value.ToString();
                this.Properties.Add(child);
            }
        }

        /// <inheritdoc />
        public new static object GetDefaultValue(string propertyName)
        {
            return ForEachVariableMapping.GetDefaultValue(propertyName);
        }

        /// <inheritdoc />
        public new static T GetDefaultValue<T>(string propertyName)
        {
            return (T)ForEachVariableMapping.GetDefaultValue(propertyName);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var schemaLocalName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", schemaLocalName);

            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.example/SsisEmitter.xsd\"");
            }

            if (!this.HasAnyBimlChildNodes()) 
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
            this.GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            // Properties are written after the base attributes, as DTS-prefixed attributes on this
            // element. Null entries are skipped.
            foreach (var item in this.Properties)
            {
                if (item != null)
                {
                    string value;
                    // An attribute is written unless a default exists for its name and equals its
                    // value under ordinal, case-sensitive string comparison. With a default of
                    // "0", a value of "0" is omitted and "1" is written as DTS:Name="1". A value
                    // of "True" against a default of "true" is still written.
                    if (this.DefaultValues is null || this.DefaultValues.Count == 0 || !this.DefaultValues.TryGetValue(item.Name, out value) || value != item.Value.ToString())
                    {
                        // The value is escaped for use inside the double-quoted attribute.
                        builder.Append(" DTS:{0}=\"{1}\"", item.Name, UnencodedXml.EscapeXmlAttribute(item.Value));
                    }
                }
            }
        }
    }
}
