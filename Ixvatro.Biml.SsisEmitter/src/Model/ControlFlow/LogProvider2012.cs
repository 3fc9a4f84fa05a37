namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    using IR;
    using Interfaces;
    using Interfaces.ControlFlow;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data.SqlTypes;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using IReferenceableItem = Ixvatro.Flow.FlowFramework.Model.IReferenceableItem;

    #nullable enable
    /// <summary>
    /// Model used for Version2012 and later. It owns a Properties collection of DtsProperty
    /// name/value pairs. Each pair is written either as a DTS: attribute or, when its name is in
    /// PropertiesToOverride, as a child element.
    /// </summary>
    public class LogProvider2012 : LogProvider
    {
        /// <summary>
        /// Created once in InitializeAstNode and exposed through a getter only, so the collection
        /// instance never changes.
        /// </summary>
        private VulcanCollection<DtsProperty> _properties;
        /// <summary>
        /// Initializes a new instance of the <see cref="LogProvider2012"/> class.
        /// </summary>
        /// <param name="parentItem">The parent <see cref="IFrameworkItem"/>.</param>
        public LogProvider2012(IFrameworkItem parentItem) : base(parentItem)
        {
            // Runs after the base constructor, so _properties is null until this call returns.
            InitializeAstNode();
        }


    #region Properties
        /// <summary>
        /// Gets the collection of Property objects.  The Property object contains 
        /// a name-value pair data structure that enables the use of a single 
        /// collection to contain various types of information.
        /// </summary>
        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}", PropertyRole.Indexer, SchemaType.Default, true)]
        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}Property", PropertyRole.Indexer, SchemaType.Element, true)]
        public override VulcanCollection<DtsProperty> Properties
        {
            get
            {
                return _properties;
            }
        }
    #endregion

    #region Binding
    
    /// <summary>
        /// Gets the value of a property by name
        /// </summary>
        /// <param name="propertyName">Name of the property to get the value for</param>
        /// <returns>The value for the given property</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // "Properties" is answered locally; every other name goes to the base lookup.
                case "Properties":
                    return this.Properties;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Method invoked when a collection property is changed.
        /// <param name="sender">The collection that changed.</param>
        /// <param name="propertyName">The name of the property that changed.</param>
        /// <param name="e">Details about the changes made to the collection.</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // The local handler runs before the base notification for the same change.
            switch (propertyName)
            {
                case "Properties":
                    this._properties_CollectionChanged(sender, e);
                    break;
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        private void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace tag items. Items that are removed, moved, or reset keep
            // whatever PropertyName they had.
            if(e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var item in e.NewItems)
                {
                                        ((IFrameworkItem)item).XmlMapping.PropertyName = "Properties";
                }
            }
            // Local listeners are notified before the external notification target.
            this.VulcanOnCollectionPropertyChanged("Properties", e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
            }
        }

    #endregion

    #region Copying

        /// <summary>
        /// Copies all the properties from the provided framework item into the current item.  
        /// </summary>
        /// <param name="frameworkItem">The target item to copy the values from.</param>
        /// <param name="unboundReferences"><see cref="UnboundReferences"/>.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Always throws: copying from another item is not supported for this type.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }


    #endregion

    #region Merging
        /// <summary>
        /// Merge two child collections with the same name
        /// </summary>
        /// <param name="frameworkItem">The framework item being merged.</param>
        /// <param name="unboundReferences">The unbound references.</param>
        /// <param name="mergeBoundXObjects">if set to <c>true</c> [merge bound x objects].</param>
        /// <exception cref="NotImplementedException"></exception>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Always throws: merging is not supported for this type.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

    #endregion


        private void InitializeAstNode()
        {
            // The collection records this item as owner and "Properties" as its property name.
            this._properties = new VulcanCollection<DtsProperty>(){ ParentItem = this, PropertyName = "Properties" };
        }
        /// <summary>
        /// Returns all the items that are considered to defined children of the current item. For properties that
        /// are not mapped directly to child <IFrameworkItem>s this method can be overridden in library elements.
        /// </summary>
        /// <returns>Collection of dependent items.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Base nodes come first, then properties in collection order.
            VulcanCollection<IFrameworkItem> items = new VulcanCollection<IFrameworkItem>();
            items.AddRange(base.DefinedAstNodes());
            // Guards the window before the constructor has created the collection.
            if (_properties != null)
            {
                foreach (var item in _properties)
                {
                    items.Add(item);
                }
            }
            return items;
        }

#region Binding

        /// <summary>
        /// Returns a collection of the scope boundaries bound to specific properties of the current item.
        /// </summary>
        /// <returns>Collection of the binding scope boundaries of the current item.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { ScopeBoundary };
        }

#endregion
        /// <summary>
        /// Creates a deep copy of the item and sets the new item's parent to null.
        /// </summary>
        /// <returns>The deep copy of the item.</returns>
        public override IFrameworkItem Duplicate()
        {
            return this.Duplicate(this.ParentItem);
        }

        /// <summary>
	    /// Creates a copy of the item in the provided target item.  Invoked from the subclass's "deep" copy method.
	    /// </summary>
	    /// <param name="duplicateMapping">A hashtable containing mappings of the source items of the current duplicate operation
        /// to their corresponding duplicate item.</param>
	    /// <returns>The duplicate item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Creates a copy of this item and sets the parent of the new item to the provided parent item.
        /// </summary>
        /// <param name="parentItem">The item that will act as the parent of the duplicated item.</param>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
	    /// Creates a copy of the item in the provided target item.  Invoked from the subclass's "deep" copy method.
	    /// </summary>
	    /// <param name="parentItem">The item that will act as the parent of the duplicated item.</param>
	    /// <param name="duplicateMapping">A hashtable containing mappings of the source items of the current duplicate operation
        /// to their corresponding duplicate item.</param>
	    /// <returns>The duplicate item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Same mapping rule as the 2008 variant: an entry for this must exist after this call.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
	    /// Copies the contents of this object into the target object
	    /// target while retaining the parents of the target.
	    /// </summary>
	    /// <param name="targetItem">The target item that will have this item's contents copied into.</param>
	    /// <param name="duplicateMapping">A hashmap that contains a mapping between source items and their corresponding new instances.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Null, or a target that is not a LogProvider2012 or subclass, throws after the base
            // copy has run.
            if (targetItem == null || !typeof(LogProvider2012).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            var castItem = (LogProvider2012) targetItem;


            // Each source property's duplicate must already be in duplicateMapping. It is added to
            // the target before its contents are copied, so the target keeps the source's order.
            foreach (var item in this.Properties) 
            {
                var duplicateItem = duplicateMapping[item];
                castItem.Properties.Add((DtsProperty) duplicateItem);
                item.DuplicateInto(duplicateItem, duplicateMapping);
            }
        }

        /// <summary>
        /// Returns an empty husk of the item.  XObjects in the husk do not have children.
        /// </summary>
        /// <param name="parentItem">The parent item of the newly created item.</param>
        /// <returns>A framework item without children XObjects whose parent is the provided item.</returns>
	    [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk has an empty Properties collection; the constructor creates it, and no
            // entries are copied.
            return new LogProvider2012(parentItem)
            {
                XmlMapping =
                {
                    PropertyName = this.XmlMapping.PropertyName,
                    XmlElementName = this.XmlMapping.XmlElementName
                }
            };
        }

        /// <summary>
        /// For an XML parse path (e.g. Package.Properties.Property.Name), this method returns a .NET 
        /// type or property.  
        /// </summary>
        /// <param name="input">Input string to be parsed.</param>
        /// <returns>Custom attribute provider.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only single-segment paths are checked here. "Properties" resolves to this class's
            // property, while "Properties/Name" or any other name goes to LogProvider.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                
                if (input == "Properties")
                {
                    
                    return typeof(LogProvider2012).GetProperty("Properties");
                }
            }
            
            return LogProvider.GetReflectionInfoFromXmlParsePath(input);
        }
    
        /// <summary>
        /// For a given AST node, returns the collection of properties that could refer to a child.
        /// </summary>
        /// <returns>Collection of properties that could refer to a child.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            
            return new List<PropertyInfo>()
            {
            }
            ;
        }

        /// <summary>
        /// Determines if the value provided recursively has the same structure as <c>this</c> item.
        /// </summary>
        /// <param name="value">The item being compared to <c>this</c>.</param>
        /// <returns>Returns <c>true</c> if the items have the same structure.  <c>false</c> otherwise.</returns>
        public override bool StructureEquals(object value)
        {
            LogProvider2012 castValue = value as LogProvider2012;
            
            return (castValue != null && this.StructureEquals(castValue));
        }
        
        private bool StructureEquals(LogProvider2012 value)
        {
            if (!base.StructureEquals(value))
                return false;
            
            // Differing counts fail at once, which also keeps the indexed loop below in range for
            // both collections.
            if (this.Properties.Count != value.Properties.Count)
                return false;
            
            for (int i = 0; i < this.Properties.Count; i ++)
            {
                // Entries that are equal by != skip the deep check. Otherwise a null entry here
                // fails, and a non-null one must match structurally. The comparison is positional:
                // the same properties in another order are unequal.
                if ((this.Properties[i] != value.Properties[i]))
                {
                    if (this.Properties[i] == null || !this.Properties[i].StructureEquals(value.Properties[i]))
                        return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Provides access to a static string that provides the friendly type name of the class.  The
        /// friendly type name typically does not include any namespace or reference other structures
        /// that might make the name unnecessarily long or complex.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get{return "LogProvider2012";}
        }

        /// <summary>
        /// Provides access to a property that provides the friendly type name of the class.  The
        /// friendly type name typically does not include any namespace or reference other structures
        /// that might make the name unnecessarily long or complex.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get{return FriendlyTypeNameStatic;}
        }
        /// <summary>
        /// Returns all children items that are defined in Ast, and that are reference XObjects.  This method 
        /// is used to ensure SymbolTable contains all Ast reference information.
        /// May need to be overriden in derived classes with complex properties that may contain IReferenceableItem implementations.
        /// </summary>
        /// <returns>Collection of All items that are reference XObjects with an Ast property name as the key.</returns>
    	public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // References from base members come first, then those of each property in order.
            var items = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            items.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            
            foreach (var item in this.Properties)
            {
                items.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            return items;
        }
    
        /// <summary>
        /// This method may be overriden to provide language specific parsing to get the value for
        /// a child item based on its name in the Xml.  Typically used to get values from a
        /// collection where the child item is uniquely identified by its name.
        /// </summary>
        /// <param name="element"></param>
        protected override void ParseNameValueMapping(XElement element)
        {
            // Every attribute of the element becomes one DtsProperty, keyed by local name with the
            // namespace dropped; DTS:Foo="1" yields Name "Foo", Value "1". Namespace declarations
            // are attributes in LINQ to XML, so they become properties too. Two attributes that
            // differ only in namespace yield two properties with the same Name.
            foreach (XAttribute attribute in element.Attributes())
            {
                var property = new DtsProperty(this);
                property.Name = attribute.Name.LocalName;
                // attribute.Value is already a string; ToString returns the same text.
                property.Value = attribute.Value.ToString();
                this.Properties.Add(property);
            }
        }

        /// <summary>
        /// Provides access to the static DefaultValue attributes.  Primary usage is data binding via a
        /// static context.
        /// </summary>
        /// <param name="propertyName">The property name to determine the data type of in the assembly's DefaultValues metadata container.</param>
        /// <returns>An object representing the value of the defined default value.</returns>
        public static new object GetDefaultValue(string propertyName)
        {
            return LogProvider.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Provides access to the DefaultValue attributes.  Primary usage is data binding via a
        /// static context.
        /// </summary>
        /// <typeparam name="T">The expected data type in order to do a quick value assignment.</typeparam>
        /// <param name="propertyName">The property name to retrieve the default value for.</param>
        /// <returns>The property's default value.</returns>
        public static new T GetDefaultValue<T>(string propertyName)
        {

            return (T)LogProvider.GetDefaultValue(propertyName);
        }
    
#region Translation
        /// <summary>
        /// Parses the current framework element and returns a fragment of Biml that corresponds to its implementation.
        /// </summary>
        /// <param name="builder">StringBuilder typed object whose append methods affect the output</param>
        /// <param name="indentCount">Number of tabs the text should be indented.</param>
        /// <param name="includeDefaultNamespace">Determines whether or not to include the default Biml Schema</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string schemaName = GetSchemaLocalName();
            builder.Append(indentCount,@"<{0}", schemaName);
            GetBimlAttributeFragment(builder);
        
            if (includeDefaultNamespace) builder.Append(@" xmlns=""http://schemas.ixvatro.com/SsisEmitter.xsd""");
        
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(@" />");
                return;
            }

            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount+1);
            builder.AppendLine(indentCount, @"</{0}>", schemaName);
            return;
        
        }

        /// <summary>
        /// First pass translating XObject's Properties to Biml attributes
        /// </summary>
        /// <param name="builder">StringBuilder typed object whose append methods affect the output</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) 
        {
            // Base attributes are written first, then one attribute per non-overridden property.
            base.GetBimlAttributeFragment(builder);

            foreach (var item in this.Properties)
            {
                // Null entries are skipped. Names in PropertiesToOverride are written as child
                // elements by GetBimlChildFragment instead, so no property appears both as an
                // attribute and as a child.
                if (item == null || PropertiesToOverride.Contains(item.Name))
                {
                    continue;
                }

                string defaultValue;

                // A value equal to its registered default is left out. With default "0" and value
                // "0" no attribute is written, while value "1" is written. The comparison is on
                // the value's ToString text.
                if (DefaultValues != null && DefaultValues.Count > 0 && DefaultValues.TryGetValue(item.Name, out defaultValue))
                {
                    if (defaultValue == item.Value.ToString())
                    {
                        continue;
                    }
                }

                // The value is escaped for use in an attribute; the name is written as stored,
                // with the DTS: prefix.
                builder.Append(@" DTS:{0}=""{1}""",item.Name, UnencodedXml.EscapeXmlAttribute(item.Value));
            }
        }

        /// <summary>
        /// Second pass, translating child XObjects to Biml
        /// </summary>
        /// <param name="builder">StringBuilder typed object whose append methods affect the output</param>
        /// <param name="indentCount">Number of tabs the text should be indented.</param>
        /// <returns>Returns true if any child elements exist.</returns>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) 
        {
            bool childrenExist = base.GetBimlChildFragment(builder, indentCount);

            // Only overridden names are written here; every other property was already written as
            // an attribute.
            foreach (var item in this.Properties)
            {
                if (PropertiesToOverride.Contains(item.Name))
                {
                    item.GetBimlFragment(builder, indentCount, false);
                }
            }


            return childrenExist;
        }
#endregion
    }
}
