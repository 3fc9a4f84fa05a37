using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
using System;
using System.Data;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Runtime;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Xml.Support;
using Ixvatro.Utility.Tuples;
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// An SSIS graph edge, representing the connection relationship between two tasks or containers.
    /// </summary>
    public class PrecedenceConstraint2012 : PrecedenceConstraint
    {
        #region Properties

        private VulcanCollection<DtsProperty> _properties;
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}", default(PropertyRole), SchemaType.Auto, true)]
        public override VulcanCollection<DtsProperty> Properties { get { return _properties; } }

        #endregion

        #region Construction
        /// <summary>
        /// The Properties collection is created first, so Properties is never null once
        /// construction finishes. The defaults are then populated for SSIS 2012, whichever version
        /// the parent uses.
        /// </summary>
        public PrecedenceConstraint2012(IFrameworkItem parentItem) : base(parentItem) { InitializeAstNode(); PopulateDefaultValues(Ixvatro.Languages.Biml.Platform.SsisVersion.Ssis2012); }
        #endregion

        #region FW-generated methods

        #region GetPropertyValue method related methods

        /// <summary>
        /// Method to retrieve the value of a property on the object by name. For
        /// use by infrastructure that has no other way of binding to properties.
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve.</param>
        /// <returns>Value of the property. Cast to retrieve complex objects.</returns>
        /// <remarks>Not all property names are recognized by this method. If a property is
        /// unrecognized, the base implementation is called.</remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Properties")
                return Properties;

            return base.GetPropertyValue(propertyName);
        }

        #endregion

        #region NotifyCollectionPropertyChanged method related methods

        /// <summary>
        /// This method is invoked to notify listeners that a child node has notified
        /// that its has changed. Ideally this just mirrors the structure of a VulcanCollectionChanged
        /// event. Because the underlying structure of collections are flexible (either implicitly collections
        /// or explicitly lists), the structure of the collection changed cannot be relied upon.
        /// Similar to the rest of the code underlying the NotifyPropertyChanged/CollectionPropertyChanged
        /// pattern on the model objects this is a low-overhead signal to invoke a refresh and recompile
        /// task. Note that addition, deletion and move of this object is an implicit change.
        /// </summary>
        /// <param name="sender">The object that generated the event.</param>
        /// <param name="propertyName">The full (dot separated) structured name of the property that generated the event.</param>
        /// <param name="e">The details of the collection change.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Only the exact name "Properties" is handled here. The base is called in every case,
            // so for this collection both the local handling and the base handling run.
            if (propertyName == "Properties")
            {
                _properties_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added and replaced items are retagged, so that they map to this collection on
            // output. Remove, Move and Reset pass through without touching the items.
            if(e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // NewItems is cast item by item to IFrameworkItem, so a non-framework item in the
                // event throws InvalidCastException.
                foreach (Ixvatro.Flow.FlowFramework.Model.IFrameworkItem newItem in e.NewItems)
                {
                    newItem.XmlMapping.PropertyName = "Properties";
                }
            }
            // Local listeners are notified before the change is forwarded up to the notification
            // target, with this node as the sender.
            VulcanOnCollectionPropertyChanged("Properties", e);
            if (PropertyChangeNotificationTarget != null)
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
        }

        #endregion

        #region FW-dependent methods (not really FW-generated)

        #region Copy / Merge methods

        /// <summary>
        /// Not supported, as the parent language is not interactive.
        /// </summary>
        /// <param name="frameworkItem">the item to copy from.</param>
        /// <param name="unboundReferences">the current table of unbound references.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copying is not supported; callers must use Duplicate instead.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>
        /// Not supported, as the parent language is not interactive.
        /// </summary>
        /// <param name="frameworkItem">the node to merge into the node.</param>
        /// <param name="unboundReferences">the current table of unbound references.</param>
        /// <param name="mergeBoundXObjects">indicates whether bound AST nodes should also be merged or simply referenced.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        #endregion

        #endregion

        #region FW node initialization methods.

        private void InitializeAstNode()
        {
            // The collection carries this node as its parent and the name "Properties", so that
            // items added later are attributed to this node and this property.
            _properties = new VulcanCollection<DtsProperty>() { ParentItem = this, PropertyName = "Properties" };
        }

        #endregion
        #endregion

        #region Orphan handling

        /// <summary>
        /// Get the list of all nodes that are subordinate to the current node,
        /// i.e., all the children of this node.
        /// </summary>
        /// <returns>child nodes. never null</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> returnList = new VulcanCollection<IFrameworkItem>();
            // The base children come first, then each property in collection order. The null check
            // covers calls that happen before InitializeAstNode has run.
            returnList.AddRange(base.DefinedAstNodes());
            if (_properties != null)
            {
                foreach (DtsProperty child in _properties)
                {
                    returnList.Add(child);
                }
            }
            return returnList;
        }

        #endregion

        #region Binding support method

        #region Defined scope calculation

        /// <summary>
        /// Return the list of scope boundaries for this node to create its 
        /// own child scope in the symbol table for use when binding its children.
        /// </summary>
        /// <returns>list of scope boundaries. Empty list if it has none.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        #endregion

        #endregion

        #region Duplicate

        /// <summary>
        /// Create a duplicate of the current node. This should make a recursive deep 
        /// copy of all properties of the node, including children or references. Any 
        /// children of this node should have its parent reference set to the current 
        /// node. References are set only by the SymbolTable to help prevent extra
        /// unnecessary references being created and needing to be cleaned up.
        /// </summary>
        /// <returns>Duplicated node.</returns>
        public override IFrameworkItem Duplicate()
        {
            // Without an explicit parent, the duplicate gets the same parent as the source.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// Create a duplicate of the current node. This should make a recursive deep 
        /// copy of all properties of the node, including children or references. Any 
        /// children of this node should have its parent reference set to the current 
        /// node. References are set only by the SymbolTable to help prevent extra
        /// unnecessary references being created and needing to be cleaned up.
        /// </summary>
        /// <param name="duplicateMapping">Dictionary of source to duplicate references.</param>
        /// <returns>Duplicated node.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Create a duplicate of the current node. This should make a recursive deep 
        /// copy of all properties of the node, including children or references. Any 
        /// children of this node should have its parent reference set to the current 
        /// node. References are set only by the SymbolTable to help prevent extra
        /// unnecessary references being created and needing to be cleaned up.
        /// </summary>
        /// <param name="parentItem">Parent for duplicate.</param>
        /// <returns>Duplicated node.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A fresh mapping means this duplicate shares no source-to-copy entries with any other
            // duplication.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Create a duplicate of the current node. This should make a recursive deep 
        /// copy of all properties of the node, including children or references. Any 
        /// children of this node should have its parent reference set to the current 
        /// node. References are set only by the SymbolTable to help prevent extra
        /// unnecessary references being created and needing to be cleaned up.
        /// </summary>
        /// <param name="parentItem">Parent for duplicate.</param>
        /// <param name="duplicateMapping">Dictionary of source to duplicate references.</param>
        /// <returns>Duplicated node.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // This call must leave an entry for this node and for each child in Properties in
            // duplicateMapping. Both are read through the dictionary indexer, which throws
            // KeyNotFoundException when an entry is missing.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            // Copy my properties.
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            // Return duplicated object.
            return (duplicateMapping[this]);
        }

        /// <summary>
        /// Duplicate the passed node into the target node. For use by
        /// subclasses to first duplicate their parent class and 
        /// then their properties.
        /// </summary>
        /// <param name="targetItem">target for the duplicate.</param>
        /// <param name="duplicateMapping">mapping from source to duplicate references.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            #region Validate Parameters

            // The target must be this type or a subtype. A null or foreign target throws
            // ArgumentException before any Properties are copied.
            if (targetItem == null || !typeof(PrecedenceConstraint2012).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");

            #endregion

            PrecedenceConstraint2012 targetTypedItem = (PrecedenceConstraint2012)targetItem;
            
            #region Duplicate Properties collection.
            // The child husks are taken from the mapping rather than created here. Each one is
            // added to the target's collection and then filled from its source, so the order of
            // the target's Properties matches the source.
            foreach (DtsProperty child in Properties)
            {
                IFrameworkItem duplicateNode = duplicateMapping[child];
                targetTypedItem.Properties.Add((DtsProperty)duplicateNode);
                child.DuplicateInto(duplicateNode, duplicateMapping);
            }
            #endregion
        }

        #endregion

        #region Duplicate Methods

        /// <summary>
        /// Implementation method for creation of a node's duplicate husk. The shell
        /// should be the correct type, but should not have any data copied from the 
        /// source node.
        /// </summary>
        /// <param name="parentItem">Parent for the duplicate.</param>
        /// <returns>Duplicated, but empty, node.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            PrecedenceConstraint2012 newNode = new PrecedenceConstraint2012(parentItem);
            // The source's XML mapping is copied onto the husk, so the duplicate is emitted under
            // the same element and property names. The constructor has already filled in the 2012
            // defaults.
            newNode.XmlMapping.PropertyName = XmlMapping.PropertyName;
            newNode.XmlMapping.XmlElementName = XmlMapping.XmlElementName;
            return newNode;
        }

        #endregion

        #region parse / reflection methods

        /// <summary>
        /// Returns the reflection info of the property bound to the given XML parse path.
        /// </summary>
        /// <param name="input">The parse path to resolve.</param>
        /// <returns>The matching property info, or the result of the base type.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Resolve locally, otherwise call into the base method.
            if (input.IndexOf("/", StringComparison.Ordinal)<0 && input == "Properties")
            {
                // Only the bare path "Properties" resolves here. Any path containing a slash, or
                // any other name, is resolved by PrecedenceConstraint. A null input throws
                // NullReferenceException from IndexOf.
                return typeof(PrecedenceConstraint2012).GetProperty("Properties");
            }
            return PrecedenceConstraint.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Returns the properties that may hold this type as a child.
        /// </summary>
        /// <returns>The potential parent properties.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // No property is declared here as a place that can hold this type.
            return new List<PropertyInfo>();
        }

        #endregion

        #region StructureEquals methods

        /// <summary>
        /// Compares an objects structure to this object. This should also be done
        /// recursively along all child nodes.
        /// </summary>
        /// <param name="value">object to compare structure against.</param>
        /// <returns>indicates whether the structure of the two objects are equal.</returns>
        public override bool StructureEquals(object value)
        {
            PrecedenceConstraint2012 typedValue = value as PrecedenceConstraint2012;
            // A null or a different type returns false. Instances of subtypes pass the cast and
            // are compared.
            return typedValue != null && StructureEquals((PrecedenceConstraint2012)value);
        }

        private bool StructureEquals(PrecedenceConstraint2012 value)
        {
            if (!base.StructureEquals(value))
                return false;

            #region Properties
            if (Properties.Count != value.Properties.Count)
                return false;

            // The comparison is by position, so two constraints with the same properties in a
            // different order are not structurally equal. The counts must also match, so an extra
            // property always makes the result false.
            for (var i = 0; i < Properties.Count; i++)
            {
                // The same instance, or null on both sides, counts as equal. A null on this side
                // only makes the result false.
                if (!ReferenceEquals(Properties[i], value.Properties[i]))
                {
                    if (ReferenceEquals(Properties[i], null) || !Properties[i].StructureEquals(value.Properties[i]))
                        return false;
                }
            }
            #endregion

            return true;
        }

        #endregion

        #region Friendly name methods

        /// <summary>
        /// A transient description of a type of the object
        /// </summary>
        public static string FriendlyTypeNameStatic { get { return "PrecedenceConstraint2012"; } }

        /// <summary>
        /// A transient description of the type of the object
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }

        #endregion

        #region ItemsReferenced methods

        /// <summary>
        /// Return a list of all the references made out from this object and its children.
        /// </summary>
        /// <returns>List of all references in tuple form.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var list = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            // The base references come first, followed by those under each property in collection
            // order.
            list.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            #region Properties
            foreach (var child in Properties)
            {
                list.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            #endregion

            return list;
        }

        #endregion

        #region Parsing methods

        #region Properties helper method

        /// <summary>
        /// Populates the properties from the attributes of the element.
        /// </summary>
        /// <param name="element">The element from which to parse the object.</param>
        protected override void ParseNameValueMapping(XElement element)
        {
            // Each attribute becomes one DtsProperty in document order, keyed by its local name
            // only. That order is kept in Properties and matters later, because StructureEquals
            // compares the two lists by position.
            foreach (XAttribute attribute in element.Attributes())
            {
                DtsProperty newProperty = new DtsProperty(this);
                newProperty.Name = attribute.Name.LocalName;
                newProperty.Value = attribute.Value.ToString();

                Properties.Add(newProperty);
            }
        }

        #endregion

        #endregion

        #region Default Values Method Section

        /// <summary>
        /// Returns the default value for the property.
        /// </summary>
        /// <param name="propertyName">The property to return the default value for.</param>
        /// <returns>The default value for a given property. Null if none exists.</returns>
        public new static object GetDefaultValue(string propertyName)
        {
            return PrecedenceConstraint.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Returns the specific default value for the property.
        /// </summary>
        /// <param name="propertyName">The property to return the default value for.</param>
        /// <typeparam name="T">The type to be returned.</typeparam>
        /// <returns>The default value for a given property. Null if none exists.</returns>
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // The cast throws InvalidCastException when the stored default is not of type T. A
            // null default yields null for reference types and throws for value types.
            return (T)GetDefaultValue(propertyName);
        }

        #endregion

        #region Code emission region

        #region Emit fragment generation

        /// <summary>
        /// Get the Xml fragment for the current PrecedenceConstraint2012.
        /// </summary>
        /// <param name="builder">the StringBuilder to populate.</param>
        /// <param name="indentCount">number of indents to apply.</param>
        /// <param name="includeDefaultNamespace">indicates whether the BIML default namespace should be applied to the parent node.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            GetBimlAttributeFragment(builder);
            // The default namespace is added only when the caller asks for it, which is normally
            // only on the outermost element.
            if (includeDefaultNamespace)
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            // With no child nodes the element is closed as self-closing. Otherwise children are
            // written one indent deeper, followed by a matching end tag.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", elementName);
        }

        /// <summary>
        /// Gets the Xml attribute fragment for the current PrecedenceConstraint2012. Since 
        /// this is an attribute fragment, any spaces in the string should be considered 
        /// significant.
        /// </summary>
        /// <param name="builder">the StringBuilder to populate.</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            #region Properties
            foreach (var property in Properties)
            {
                // Null entries in Properties are skipped instead of being written.
                if (property != null)
                {
                    var value = string.Empty;
                    // A property is left out only when DefaultValues holds an entry under the same
                    // name whose text equals the property's text exactly, using ordinal,
                    // case-sensitive string equality. For example, with a stored default of "" for
                    // Description, a property Description="" writes nothing, while
                    // Description="Nightly" writes DTS:Description="Nightly". When DefaultValues
                    // is null or empty, every property is written.
                    if (DefaultValues != null && DefaultValues.Count > 0 && DefaultValues.TryGetValue(property.Name, out value) && value == property.Value.ToString())
                        continue;
                    
                    // Every property is written under the DTS prefix, whatever namespace its
                    // source attribute had. Only the value is escaped; the name is written as
                    // stored, since parsing took it from an attribute local name.
                    builder.Append(" DTS:{0}=\"{1}\"", property.Name, UnencodedXml.EscapeXmlAttribute(property.Value));
                }
            }
            #endregion
        }
        #endregion

        #endregion
    }
}
