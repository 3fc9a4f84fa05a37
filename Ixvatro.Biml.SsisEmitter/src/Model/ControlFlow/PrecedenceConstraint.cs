using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Xml;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Utility.Tuples;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    ///<summary>An AST node for representing a SSIS PrecedenceConstraint. </summary>
    public abstract class PrecedenceConstraint : PropertyProvider, IPrecedenceConstraint
    {
        /// <summary>
        /// Delegates to the context-only overload, so the variant returned depends only on the
        /// context's package format version.
        /// </summary>
        public static IPrecedenceConstraint CreatePrecedenceConstraint(IFrameworkItem parentItem, object context, XElement element)
        {
            return CreatePrecedenceConstraint(parentItem, context);
        }

        /// <summary>
        /// Factory for the two variants: any version below Version2012 gets
        /// PrecedenceConstraint2008, and Version2012 or later gets PrecedenceConstraint2012. A null
        /// context or one that is not a Context throws ArgumentException.
        /// </summary>
        public static IPrecedenceConstraint CreatePrecedenceConstraint(IFrameworkItem parentItem, object context)
        {            
			Context irContext = context as Context;
            // The type test rejects null as well as other types, so irContext is non-null past
            // this point.
            if (!(context is Context))
            {
                // The message names the actual type of the context, or "Null" when none was given.
                throw new ArgumentException(string.Format("{0} is an invalid context. Expected {1}", context != null ? context.GetType().FullName : "Null", typeof(Context).FullName), "context");
            }

            // This is an ordered comparison on the version enum, so only versions ranked below
            // Version2012 take the older variant.
            if (irContext.SsisVersion < SsisVersion.Version2012)
            {
                return  new PrecedenceConstraint2008(parentItem);
            }
            else
            {
                return new PrecedenceConstraint2012(parentItem);
            }
        }

        /// <summary>
        /// Standard constructor for PrecedenceConstraint that registers the node to its parent
        /// item and initializes its child collections.
        /// </summary>
        /// <param name="parentItem">The parent item for this node.</param>
        protected PrecedenceConstraint (IFrameworkItem parentItem) : base(parentItem)
        {
            // The collection is created here, before any parsing, duplication or serialization can
            // reach it.
            InitializeAstNode();
        }

        #region Infrastructure 

        /// <summary>Gets the resource identifier for the SsisEmitter.PrecedenceConstraint component.</summary>
        public override string RefId
        {
            get
            {
                // When the parent is a PropertyProvider the id nests under the parent's id. For
                // example, parent RefId "Pkg" and Name "C1" give "Pkg.PrecedenceConstraints[C1]".
                // Any other parent, or none, yields Name alone.
                PropertyProvider propertyProviderParent = ParentItem as PropertyProvider;

                if(propertyProviderParent != null)
                {
                    return string.Format(CultureInfo.CurrentCulture,"{0}.PrecedenceConstraints[{1}]", propertyProviderParent.RefId, this.Name);
                }

                return Name;
            }
        }

        /// <summary>
        /// Initializes DefaultValues for this instance.
        /// </summary>
        protected void PopulateDefaultValues (SsisVersion ssisVersion)
        {
            // Defaults are keyed by markup attribute name and held as strings. The exception is
            // LogicalAnd, whose false is converted through Utility.ConvertValue for the given
            // version.
            DefaultValues.Add("Description", string.Empty);
                            DefaultValues.Add("EvalOp", "2");
                            DefaultValues.Add("Expression", string.Empty);
                            DefaultValues.Add("LogicalAnd", Utility.ConvertValue(false, ssisVersion));
                            DefaultValues.Add("Value", "0");
        }

        #endregion

        #region Incremental Change Tracking Update

        /// <summary>
        /// Assigned once in InitializeAstNode and never reassigned in this class.
        /// </summary>
        private VulcanCollection<ExecutableReference> _executableReferences;

        #region AST Properties

		/// <summary>Gets the value of the ExecutableReferences property on this node.</summary>
        [AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}Executable", PropertyRole.None, SchemaType.Complex, true)]
        public VulcanCollection<ExecutableReference> ExecutableReferences
        {
            get { return _executableReferences; }
        }

            /// <summary>
            /// The set counter rises on every permitted assignment, even one with an equal value.
            /// The explicit-set flag only turns on when the value actually changes, and it never
            /// turns off.
            /// </summary>
            private string _from;
            private bool _isFromExplicitlySet;
            private Int32 _countSetFrom;

		/// <summary>
		/// Gets or sets the value of the From property on this node.
		/// </summary>
		/// <value>The From property is of type System.String.</value>
        [AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}From", PropertyRole.None, SchemaType.Attribute, false)]
        public string From
        {
			get { return _from; }
            set 
            {
                // On a read-only node, writes are dropped without error unless the global override
                // is on. Parsing and duplication write through this setter, so they are affected
                // too.
                if (!IsAstNodeReadOnly || VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems)
                {
                    _countSetFrom++;
                    // With the change infrastructure globally disabled, the value and flag are
                    // still updated, but no event is raised.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_from != value)
                        {
                            _isFromExplicitlySet = true;
                        }
                    
                        _from = value;
                    }
                    else
                    {
                        // Nothing is raised for an unchanged value. The old value is kept first so
                        // the event can carry both the old and the new value.
                        if (_from != value) 
                        {
		                    string e = _from;

				            _from = value;
				            _isFromExplicitlySet = true;

                            VulcanOnPropertyChanged("From", e, this._from);
                            // The node's own change event is raised first, and the external target
                            // is notified second.
                            if (PropertyChangeNotificationTarget != null) 
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("From"));
                            }
                        }
                    }
                }
            }
        }

            private string _to;
            private bool _isToExplicitlySet;
            private Int32 _countSetTo;

		/// <summary>
		/// Gets or sets the value of the To property on this node.
		/// </summary>
		/// <value>The To property is of type System.String.</value>
        [AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}To", PropertyRole.None, SchemaType.Attribute, false)]
        public string To
        {
			get { return _to; }
            set 
            {
                // Follows the same rules as From: blocked when read-only, counted on every write,
                // flagged and notified only on a real change.
                if (!IsAstNodeReadOnly || VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems)
                {
                    _countSetTo++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_to != value)
                        {
                            _isToExplicitlySet = true;
                        }
                    
                        _to = value;
                    }
                    else
                    {
                        if (_to != value) 
                        {
		                    string e = _to;

				            _to = value;
				            _isToExplicitlySet = true;

                            VulcanOnPropertyChanged("To", e, this._to);
                            if (PropertyChangeNotificationTarget != null) 
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("To"));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region AST Methods
		#region AST Interface Methods

        /// <summary>Gets the value of a property given a property name.</summary>
        /// <param name="propertyName">Name of the property to retrieve.</param>
        /// <returns>The value of the property if found, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
            // Keys are .NET property names rather than markup names. Unknown names fall through to
            // the base.
            if (propertyName == "ExecutableReferences")
            {
                return ExecutableReferences;
            }
            else if (propertyName == "From")
            {
                return From;
            }
            else if (propertyName == "To")
            {
                return To;
            }
            else
            {
    			return base.GetPropertyValue(propertyName);
            }
		}

        /// <summary>Raised when a collection property has a new item added or when an item is removed.</summary>
        /// <param name="sender">The object sending the notification.</param>
        /// <param name="propertyName">The name of the collection the notification applies to.</param>
        /// <param name="e">The event args for the collection change notification.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
            // This node's handling runs before the base notification.
            if (propertyName == "ExecutableReferences")
            {
                _executableReferences_CollectionChanged(sender, e);
            }
	    	base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

        private void _executableReferences_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace carry NewItems. Each new item is tagged with the owning
            // property, while removed items are left as they are.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    item.XmlMapping.PropertyName = "ExecutableReferences";
                }
            }
            // Ensure we first attempt to raise the VulcanCollectionParent.OnCollectionPropertyChanged method
            this.VulcanOnCollectionPropertyChanged("ExecutableReferences", e);
            
            // The external target is notified after this node's own collection event.
            if (this.PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ExecutableReferences", e);    
            }
        }
		#endregion 

		#region AST Serialization Methods

        /// <summary>Creates a duplicated object based on the current object's definition.</summary>
        /// <param name="frameworkItem">Framework item with definition.</param>
        /// <param name="unboundReferences">Set to true to disable building of bound internal references.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Always throws. Copies are made through Duplicate and DuplicateInto on a concrete
            // variant.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>Merges an object's definition from another definition.</summary>
        /// <param name="frameworkItem">The framework item to merge from.</param>
        /// <param name="unboundReferences">Set to true to disable building of bound internal references.</param>
        /// <param name="mergeBoundXObjects">Merge properties that are bound to external XObjects.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>Emits the Xml resulting from a particular action.</summary>
        /// <param name="action">The action whose Xml should be emitted.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Always throws. Markup is produced only by the full GetBimlFragment pass.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>Emits the Xml resulting from a property on the node.</summary>
        /// <param name="propertyName">Property name to emit the XML for.</param>
        /// <param name="index">The index of the member on the property to emit the XML for, 0 (or 1) for the first member, 2 for the next, etc.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

		#endregion

        #region AST Construction Methods

        private void InitializeAstNode()
        {
            // The collection is given this node as its parent and "ExecutableReferences" as its
            // property name.
            _executableReferences = new VulcanCollection<ExecutableReference>() {ParentItem = this, PropertyName = "ExecutableReferences"};
        }
		#endregion
        #endregion
        #endregion

        #region Language Implementation

        #region AST Methods

        #region AST Query Methods

        /// <summary>Get collection of all nodes defined by this node, as well as the property names they are defined on.</summary>
        /// <returns>List of all nodes defined by this node or any child nodes and their scope parent.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
			VulcanCollection<IFrameworkItem> definedItems = new VulcanCollection<IFrameworkItem>();
            // Base-defined nodes come first, then the references in collection order.
            definedItems.AddRange(base.DefinedAstNodes());

			if (this._executableReferences != null) foreach(ExecutableReference item in _executableReferences) definedItems.Add(item);

            return definedItems;
        }

        #endregion
        #endregion

        #region Inline Methods

        /// <summary>
        /// Returns the local schema name for this node type to be used when serializing or parsing XML.
        /// </summary>
        /// <returns>The local schema name for this node type.</returns>
        public override string GetSchemaLocalName()
        {
            // The DTS-prefixed element name is used only when the node is mapped under
            // "PrecedenceConstraints". Any other mapping takes the base name.
            if (this.XmlMapping.PropertyName == "PrecedenceConstraints")
            {
                return "DTS:PrecedenceConstraint";
            }
            if (this.XmlMapping.PropertyName == "PrecedenceConstraints")
            {
                return "DTS:PrecedenceConstraint";
            }
            if (this.XmlMapping.PropertyName == "PrecedenceConstraints")
            {
                return "DTS:PrecedenceConstraint";
            }

            return base.GetSchemaLocalName();
        }

        /// <summary>Returns a list of scope boundaries for the binding rules.</summary>
        /// <returns>Collection of scope boundaries for the binding rules.</returns>
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The only binding scope is this node's own boundary.
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        #endregion

        #region Abstract Methods

        // Duplication methods
        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
        public override IFrameworkItem Duplicate()
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <param name="duplicateMapping">Dictionary containing the map of duplicated nodes to their sources.</param>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <param name="parentItem">Parent node for the new node.</param>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <param name="parentItem">Parent node for the new node.</param>
        /// <param name="duplicateMapping">Dictionary containing the map of duplicated nodes to their sources.</param>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

        /// <summary>Creates a complete duplicate of the source item, maps the new nodes into the current item.</summary>
        /// <param name="targetItem">The node to duplicate the input node into.</param>
        /// <param name="duplicateMapping">Dictionary containing the map of duplicated nodes to their sources.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
			// The base copy runs before the type check. The check therefore guards only the
			// members copied below.
			base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !typeof(PrecedenceConstraint).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            PrecedenceConstraint targetTypedNode = (PrecedenceConstraint)targetItem;

            #region AST Child Element Duplication
            // Precondition: duplicateMapping already holds a duplicate for every child, otherwise
            // the lookup throws KeyNotFoundException. Each duplicate is added to the target before
            // it is filled, which keeps the source order.
            foreach (ExecutableReference child in this.ExecutableReferences)
            {
                IFrameworkItem targetChild = duplicateMapping[child];
                targetTypedNode.ExecutableReferences.Add((ExecutableReference)targetChild);
                child.DuplicateInto(targetChild, duplicateMapping);
            }
            #endregion

            #region AST Property Duplication

            // These go through the public setters, so on the target they count as explicit sets
            // and raise change events. On a read-only target they are dropped.
            targetTypedNode.From = From;
            targetTypedNode.To = To;
            #endregion
        }

        /// <summary>Creates a new IFrameworkItem with the same definition as the current item but is not a full duplicate.</summary>
        /// <param name="parentItem">Parent node for the new node.</param>
        /// <returns>New IFrameworkItem containing the same definition as the current node but without children.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

		#endregion

        #region Parsing Methods
        /// <summary>Returns the system parse path information for the provided framework item string.</summary>
        /// <param name="input">The parse string to retrieve the .NET reflection information for.</param>
        /// <returns>Either a PropertyInfo or a Type corresponding to the path component, or null if not found.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath (string input)
        {            
            if (input.IndexOf ("/", StringComparison.Ordinal) < 0)
            {
                if (input == "ExecutableReferences")
                {
                    return typeof (PrecedenceConstraint).GetProperty ("ExecutableReferences");
                }
                if (input == "{www.microsoft.com/SqlServer/Dts}From")
                {
                    return typeof (PrecedenceConstraint).GetProperty ("From");
                }
                if (input == "{www.microsoft.com/SqlServer/Dts}To")
                {
                    return typeof (PrecedenceConstraint).GetProperty ("To");
                }
            }
            return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>Returns a list of .NET property information objects that correspond to properties on a parent property where this framework item can be found.</summary>
        /// <returns>A list of property information objects that correspond to properties on a parent property where this node can be found.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
            // These are the three container types that can hold this node under their
            // PrecedenceConstraints property.
            return new List<PropertyInfo> { typeof(Container).GetProperty("PrecedenceConstraints"), typeof(Container2008).GetProperty("PrecedenceConstraints"), typeof(Container2012).GetProperty("PrecedenceConstraints") };
        }
        #endregion 

        #region BimlObject Methods

        /// <summary>Determines whether two objects have the same structure.</summary>
        /// <param name="value">Object to compare against.</param>
        public override bool StructureEquals(object value)
        {
            PrecedenceConstraint  typedOtherNode = value as PrecedenceConstraint;
            // Null or any object that is not a PrecedenceConstraint compares unequal.
            return typedOtherNode != null && StructureEquals(typedOtherNode);
        }

        private bool StructureEquals(PrecedenceConstraint value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            // The comparison is order-sensitive: counts must match and references are compared
            // position by position.
            if (this.ExecutableReferences.Count != value.ExecutableReferences.Count)
            {
                return false;
            }
            for (int i = 0; i < this.ExecutableReferences.Count; i++)
            {
                // Entries that are equal by == skip the deep comparison. A null on this side
                // against a different entry fails.
                if (this.ExecutableReferences[i] != value.ExecutableReferences[i])
                {                
                    if (this.ExecutableReferences[i] == null || !this.ExecutableReferences[i].StructureEquals(value.ExecutableReferences[i]))
                    {
                        return false;
                    }
                }
            }
            // This is an ordinal string comparison, and null matches only null.
            if (this.From != value.From)
            {
                return false;
            }
            if (this.To != value.To)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Convenience Methods

        /// <summary>Gets the friendly type name of this node.</summary>
        public static new string FriendlyTypeNameStatic
        {
            get
            {
                return "PrecedenceConstraint";
            }
        }

        /// <summary>Description of this node type.  Including the FriendlyTypeName.</summary>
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

		#region Properties

        #region Pure Virtuals

        /// <summary>Returns the collection of all items found by scanning this node and all dependent nodes for item references.</summary>
        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var items = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            // Base items come first, then each reference's items in collection order.
            items.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            foreach (ExecutableReference child in this._executableReferences)
            {
                items.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }

            return items;
        }
        #endregion

        #endregion

        #region Methods

        protected override void ParseAttribute (XAttribute attribute, ParserContext context)
        {  
            // Attributes are matched by full namespaced name. A recognised attribute gets the
            // owning node and the property name as annotations, and anything else goes to the
            // base.
            if (attribute.Name == (XName)"{www.microsoft.com/SqlServer/Dts}From")
            {
                // Assigned through the setter, so the read-only and change-event rules apply
                // during parsing.
                this.From = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("From");
            }
            else if (attribute.Name == (XName)"{www.microsoft.com/SqlServer/Dts}To")
            {
                this.To = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("To");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }

        protected override void ParseChild (XElement child, ParserContext context)
        {
            if (child.Name == XName.Get ("{www.microsoft.com/SqlServer/Dts}Executable"))
            {
                // The child's file, mapping and change-tracking setting are set before it parses.
                // It joins the collection only after its own parse completes.
                ExecutableReference item = new ExecutableReference(this);
                item.BimlFile = context.BimlFile;
                item.XmlMapping.PropertyName = "ExecutableReferences";
                item.XmlMapping.FlowFile = context.BimlFile;
                item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                
                ParserContext childContext = context.CreateSubContext(child, item);
                item.ParseInto(childContext);
                this.ExecutableReferences.Add (item);
            }
            else
            {
                base.ParseChild(child, context);
            }
        }

        /// <summary>Returns default value for property From.</summary>
        public static new string FromDefaultValue
        {
            // Both defaults are null. Because null values are omitted on output, an unset From or
            // To writes no attribute.
            get { return default(string); }
        }
        /// <summary>Returns default value for property To.</summary>
        public static new string ToDefaultValue
        {
            get { return default(string); }
        }

        /// <summary>Gets the default value of a property given a property name.</summary>
        /// <param name="propertyName">Name of the property to retrieve.</param>
        /// <returns>The default value of the property if found, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static object GetDefaultValue (string propertyName)
        {
            // Only From and To are answered here, and every other name goes to PropertyProvider.
            if (propertyName == "From")
                return FromDefaultValue;
            if (propertyName == "To")
                return ToDefaultValue;
            return PropertyProvider.GetDefaultValue(propertyName);
        }

        /// <summary>Strongly typed method to get the default value of a property given a property name.</summary>
        /// <param name="propertyName">Name of the property to retrieve.</param>
        /// <returns>The default value of the property if found, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // Throws InvalidCastException when the default does not fit T. A null default with a
            // value-type T throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>Appends the associated Biml fragment to the provided CulturedStringBuilder based on AST properties.</summary>
        /// <param name="builder">CulturedStringBuilder object to append the serialized fragment to.</param>
        /// <param name="indentCount">Level of indentation to use for the Biml serialization.</param>
        /// <param name="includeDefaultNamespace">Boolean value indiciating whether local schema for this node type should be declared as the default namespace.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Biml element declaration
            string localName = GetSchemaLocalName();
            // With no children the output is "<DTS:PrecedenceConstraint ... />". Otherwise it is
            // an open tag, children one indent level deeper, and a closing tag.
            builder.Append(indentCount, "<{0}", localName);

            GetBimlAttributeFragment(builder);

            // The namespace declaration follows the attributes and is written only on request.
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            // The self-closing choice must match what GetBimlChildFragment would write, which is
            // why both depend on the same collection.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", localName);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            // Null values are skipped, but an empty string still writes an empty attribute. Values
            // are escaped before writing.
            if (this.From != null)
                builder.Append(" DTS:From=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.From == null ? string.Empty : this.From.ToString()));
            if (this.To != null)
                builder.Append(" DTS:To=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.To == null ? string.Empty : this.To.ToString()));

        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written before the references. The method returns true even when
            // it wrote nothing.
            base.GetBimlChildFragment(builder, indentCount);

            if (this._executableReferences.Count > 0)
            {
                foreach (var child in this._executableReferences)
                {
                    child.GetBimlFragment(builder, indentCount, false);
                }
            }

            return true;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Any reference forces the open and close form, even when the base has no children.
            return (this._executableReferences.Count > 0 || base.HasAnyBimlChildNodes());
        }
        #endregion

        #endregion

        /// <summary>
        /// Explicit interface member that forwards to the base implementation.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged (string propertyName)
        {
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
