/*
 * Models a named item in a project tree and gives it a dotted scoped name built from its enclosing
 * scope boundary. Renaming captures the old name, scoped name and label, raises change events,
 * updates the symbol table and, for a scope boundary, tells each referenceable defined successor
 * to rebuild its own scoped name and label. Incoming references are tracked in a set whose size is
 * mirrored into ReferenceCount, and Undefine uses that set to detach the item before removing it
 * from the symbol table. The item can also be duplicated through a symbol-table-built mapping,
 * written out as JSON or XML, and read from an XML Name attribute. Copying, merging and
 * incremental XML emission are not supported and throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.CoreModel
{  
    /// <summary>
    /// Adds a Name to a project item and derives a scoped name from it. It also acts as a reference
    /// target that other items register with and unregister from, and as a symbol that DefineSymbol
    /// and Undefine add to and remove from the provider's symbol table.
    /// </summary>
    public class NamedCoreFrameworkItem : ProjectBaseItem, IReferenceableItem, INamedItem, IScopedNameIndexable
    {
        #region "Constructors"
/// <summary>
/// The base constructor runs first, then the References set is created empty, so Reference,
/// Unreference and Undefine never meet a null set on a new item.
/// </summary>
public NamedCoreFrameworkItem(IFrameworkItem parentItem)
: base(parentItem)
{
InitializeAstNode(); 
}
        #endregion
        #region "Indexers"
        #endregion
        #region "Properties"
        /// <summary>
        /// Gets the scoped name for the object.  This value is guaranteed to be a fully-qualified name that uniquely identifies this object within this project.
        /// </summary>
        /// <value>The scoped name of the object.</value>
        /// <seealso cref="string" />
        [Browsable(false)]
        public string ScopedName
        {
            get
            {
                // Recomputed on every read from the current Name and scope boundary, so it always
                // reflects the latest values of both and is never cached.
                return this.BuildScopedName(Name);
            }
        }

        /// <summary>
        /// Gives the scoped name that a given name would have under this item's scope boundary. For
        /// example, boundary scoped name "Pkg" and name "Task1" give "Pkg.Task1"; with no boundary
        /// the name is returned unchanged.
        /// </summary>
        public string BuildScopedName(string name)
        {
            // The boundary is read once into a local, so the null test and the format call both
            // use the same value.
            IScopeBoundary scopeBoundary = ScopeBoundary;

            return scopeBoundary == null ?
                // there is no scope boundary. the non-scoped portion of the scoped name is the object's name.
                name :
                // there is a scope boundary. set the scoped name equal to the non-scoped portion of the scoped name
                // ({Item1.}) followed by the scope separator and the object's name.
                String.Format(CultureInfo.InvariantCulture, "{0}.{1}", scopeBoundary.ScopedName, name);
        }
        [AstXNameBinding("Name", PropertyRole.Definition, SchemaType.Attribute, false)]    
        public string Name { 
            get { 
                return _name; 
            } 
            set
            {
                // Some designers set "\b" (i.e. the backspace character, '\u0008') as the name.
                // This at least causes it to get treated as a null or empty value.
                if (value == "\b")
                {
                    value = String.Empty;
                }

                // A write is accepted only when the item is not read-only, or when the global
                // override flag allows writes to read-only items. Any other assignment is ignored
                // without an error.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // Counts every accepted assignment, including one that leaves the value the
                    // same, because the increment comes before the comparison.
                    ++this._countSetName;
                
                    // With the global change infrastructure disabled, the value is stored
                    // directly. No events, symbol table updates or successor notifications happen,
                    // and the explicit flag is set only when the value actually differs.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._name != value)
                        {
                            _isNameExplicitlySet = true;
                        }
                
                        this._name = value;
                        return;
                    }
                
                    // Assigning the current name again does nothing beyond raising the counter
                    // above.
                    if (this._name != value)
                    {
						// The old name, scoped name and item label are captured before _name is
						// written. ScopedName and ItemLabel are derived from the name and would
						// already show the new value once the field changes.
						string oldValue = this._name;
						string oldScopedName = this.ScopedName;
                        string oldItemLabel = this.ItemLabel;

						// NameChanging fires before the field is written, so its handlers still
						// read the old Name from the item.
						this.OnNameChanging(oldValue, value);

						UnboundReferences newUnboundReferences = null;
						
						this._name = value;
						this._isNameExplicitlySet = true;
						this.VulcanOnPropertyChanged("Name", oldValue, this._name);

						
						// Raises this item's scoped-name change with full old and new names, for
						// example "Pkg.Old" to "Pkg.New". OnScopedNameChanged also updates this
						// item's symbol table entry.
						this.OnScopedNameChanged(oldScopedName, this.ScopedName);
					
						// Only a scope boundary's rename changes the scoped names of the items it
						// defines, so only then are successors walked. Each referenceable
						// successor gets the boundary's old and new scoped name and label, and
						// appends its own Name to both.
						if (this is IScopeBoundary)
						{
							foreach (IFrameworkItem definedSuccessor in AllDefinedSuccessors(false))
							{
								IReferenceableItem referenceableItem = definedSuccessor as IReferenceableItem;
								if (referenceableItem != null)
								{
									referenceableItem.NotifyScopeBoundaryScopedNameChanged(oldScopedName, this.ScopedName);
									referenceableItem.NotifyScopeBoundaryItemLabelChanged(oldItemLabel, this.ItemLabel);
								}
							}
						}
						
						// NameChanged fires after every scope notification, so its handlers see
						// the whole subtree already carrying the new scoped names.
						this.OnNameChanged(oldValue, this._name);
						
						// Three separate notifications are sent, because ScopedName and ItemLabel
						// both depend on Name and bindings to any of them may need refreshing.
						if (this.PropertyChangeNotificationTarget != null)
						{
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Name"));
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ScopedName"));
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ItemLabel"));
						}
						
						if (newUnboundReferences != null && this.SymbolTableProvider != null)
						{
							newUnboundReferences.ResolveAll(this.SymbolTableProvider.SymbolTable);
						}
					}
                }
            }
        }

        /// <summary>
        /// Backing field for Name. It starts null, which matches NameDefaultValue.
        /// </summary>
        private string _name = null;
        
        // This is not meant to be set in the object creation state diagram, but instead, it reflects a state where the name may just be
        // a default empty string ("") or something auto-populated from the Wizard (since the Wizard prompts for a Name as its first
        // question, we find ourselves in such a situation).   Consequently, it is not necessarily correct to say that a created object
        // has had its Name set explicitly at the time of creation.
        private bool _isNameExplicitlySet = false;

        /// <summary>
        /// Incremented on each Name assignment that passes the read-only check, whether or not the
        /// value changes.
        /// </summary>
        private int _countSetName = 0;

        /// <summary>
        /// Holds the weak listeners registered through AddScopedNameChangedEventListener. Keeping
        /// them here lets RemoveScopedNameChangedEventListener find the exact wrapper to hand back
        /// to the event manager. The list is created on first use.
        /// </summary>
        private List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _scopedNameChangedListeners;

        /// <summary>
        /// Reflective property lookup: "Name" is answered here and every other property name falls
        /// through to the base item.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Name")
            {
                return this.Name;
            }
            
            return base.GetPropertyValue(propertyName);
        }
        /// <summary> 
        /// The ReferenceCount property allows consumers (such as UI) to determine how many
        /// other framework items have a reference to this item.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]    
        public int ReferenceCount { 
            get 
            {
                return _referenceCount;
            }
	
            // A property change carrying the old and new count is raised only when the value
            // actually changes, so resyncing to the same count is silent.
            set 
            {
                if (this._referenceCount != value) 
                {
				    int oldValue = this._referenceCount;
				
				    this._referenceCount = value; 

                    this.VulcanOnPropertyChanged("ReferenceCount", oldValue, this._referenceCount);
                }
            }
        }
        
        private int _referenceCount = 0;
        
        /// <summary>
        /// The set of incoming references to this item. FrameworkItemReference equality decides
        /// whether a repeated Reference call with the same item and property is treated as a
        /// duplicate.
        /// </summary>
        [Browsable(false)]
        public HashSet<FrameworkItemReference> References { get; private set; }        
        #endregion
        #region "Methods"
        /// <summary>
        /// Copying, merging and the two incremental XML emission methods all throw
        /// NotImplementedException. Duplicate is the supported way to copy an item of this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, Boolean mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(String propertyName, Int32 index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        private void InitializeAstNode()
        {
	        References = new HashSet<FrameworkItemReference>();
        }

        /// <summary>
        /// The binding scope is the immediate scope boundary alone, returned as a one-element list;
        /// that element is null when the item has no boundary.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { ScopeBoundary };
        }
        /// <summary>
        /// Every Duplicate overload funnels into the two-argument form. The parent defaults to the
        /// current parent and the mapping defaults to a new empty dictionary.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            return this.Duplicate(this.ParentItem);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The symbol table first fills duplicateMapping with an entry for this item under the
            // given parent. The indexer on the next line throws KeyNotFoundException if no such
            // entry was added. DuplicateInto then copies state into the mapped item, and that same
            // item is returned.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base state is copied first. The type check that follows accepts only a
            // NamedCoreFrameworkItem or a subclass, and only such a target receives this item's
            // Name. A null target or a target of the wrong type throws ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            
            if (targetItem == null || !typeof(NamedCoreFrameworkItem).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            
            ((NamedCoreFrameworkItem)targetItem).Name = this.Name;
        }
        /// <summary>
        /// Creates an empty shell of the same type under parentItem, copying only the XML mapping's
        /// property and element names. Name and other state arrive later through DuplicateInto.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new NamedCoreFrameworkItem(parentItem)
                {
                    XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName }
                };
        }
        /// <summary>
        /// Appends Name, and ScopedName when requested, after the base item's properties.
        /// includeLeadingComma is passed by ref so each writer knows whether a comma must come
        /// before its pair, and it is set true after any pair is written.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<String, String> overrideProperties, ref Boolean includeLeadingComma, Boolean includeGuid, Boolean includeScopedName, Boolean camelCaseNames, Boolean includeObjectType, Boolean includeDefaultValues, Boolean includeNullValues, Boolean includeEmptyCollections)
        {
            
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            
            if (includeScopedName)
            {
                // For example, with a comma due and camelCaseNames set, this writes ,"scopedName":
                // "Pkg.Task1".
                builder.AppendFormat("{0}\"{1}\": \"{2}\"", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "scopedName" : "ScopedName", this.ScopedName);
                includeLeadingComma = true;
            }

            // A null Name is written as a literal null only when includeNullValues asks for it;
            // otherwise the pair is left out. A non-null name is JSON-escaped and quoted, e.g.
            // "name": "Task1".
            if (this.Name != null || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "name" : "Name", this.Name == null ? "null" : "\"" + this.Name.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
        }
        /// <summary>
        /// Maps an XML parse path to reflection info. Only the bare path "Name", with no slash
        /// segments, resolves to this class's Name property; every other path is resolved by
        /// ProjectBaseItem.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(String input)
        {
            if (input.IndexOf("/", System.StringComparison.Ordinal) < 0 && input == "Name")
            {
                return typeof(NamedCoreFrameworkItem).GetProperty("Name");
            }

            return ProjectBaseItem.GetReflectionInfoFromXmlParsePath(input);
        }
        /// <summary>
        /// No properties of this type can hold other items as children, so the list is empty.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>()
            {
            };
        }
        /// <summary>
        /// Structural equality requires the other object to be a NamedCoreFrameworkItem and then
        /// relies only on the base comparison; Name is not compared in this class.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            NamedCoreFrameworkItem namedCoreFrameworkItem = value as NamedCoreFrameworkItem;
            return namedCoreFrameworkItem != null && this.StructureEquals(namedCoreFrameworkItem);
        }
        private bool StructureEquals(NamedCoreFrameworkItem value)
        {
            if (!base.StructureEquals(value)) return false;
	        return true;
        }
        /// <summary>
        /// The static type name behind FriendlyTypeName. It is declared with new so that a subclass
        /// can hide it with its own name.
        /// </summary>
        new public static String FriendlyTypeNameStatic
        {
            get
            {
                return "NamedCoreFrameworkItem";
            }
        }
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override String FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }
        #endregion
        #region "Events"
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IScopeBoundary ScopeBoundary
        {
            get
            {
                return base.ScopeBoundary;
            }
            // The setter writes and notifies only when the boundary object actually changes. It
            // then compares the dotted names before and after the change, and only a difference
            // triggers a refresh of every referenceable defined successor.
            protected set
            {
                IScopeBoundary oldValue = base.ScopeBoundary;
                
                if (oldValue != value)
                {
                    base.ScopeBoundary = value;                    
                    
                    // Example: old boundary "A", new boundary "B" and Name "X" give "A.X" versus
                    // "B.X", so successors are refreshed. Two different boundaries that share a
                    // scoped name give equal strings, so no refresh happens.
                    string oldSignificantScopedName = oldValue == null ? this.Name : oldValue.ScopedName + "." + this.Name;
                    string newSignificantScopedName = value == null ? this.Name : value.ScopedName + "." + this.Name;
                    
                    if (oldSignificantScopedName != newSignificantScopedName)
                    {
                        // Each successor is passed its own current scoped name and label as both
                        // arguments. Its handler appends its Name, updates its symbol table entry
                        // and raises its change events.
                        foreach (IFrameworkItem definedSuccessor in AllDefinedSuccessors())
                        {
                            IReferenceableItem referenceableItem = definedSuccessor as IReferenceableItem;
                            if (referenceableItem != null)
                            {
                                referenceableItem.NotifyScopeBoundaryScopedNameChanged(referenceableItem.ScopedName, referenceableItem.ScopedName);
                                referenceableItem.NotifyScopeBoundaryItemLabelChanged(referenceableItem.ItemLabel, referenceableItem.ItemLabel);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A prefix to a Scoped Name when the object resides within a component that is not directly a Scope Boundary
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string ScopedNamePrefix 
        {
            get
            {
                return this.ScopedNamePrefixBackingStore;
            }
			
            protected set
            {
                if (this.ScopedNamePrefixBackingStore != value)
                {
                    // The old value is built before the backing store is overwritten. For example,
                    // a prefix going from null to "Grp" with Name "X" compares "X" against
                    // "Grp.X".
                    string oldSignificantScopedName = this.ScopedNamePrefixBackingStore != null ? this.ScopedNamePrefixBackingStore + "." + this.Name : this.Name;

					this.ScopedNamePrefixBackingStore = value;
					
					string newSignificantScopedName = value != null ? this.ScopedNamePrefixBackingStore + "." + this.Name : this.Name;
				
                    if (oldSignificantScopedName != newSignificantScopedName)
                    {
                        foreach (IFrameworkItem definedSuccessor in AllDefinedSuccessors())
                        {
                            IReferenceableItem referenceableItem = definedSuccessor as IReferenceableItem;
                            if (referenceableItem != null)
                            {
                                referenceableItem.NotifyScopeBoundaryScopedNameChanged(referenceableItem.ScopedName, referenceableItem.ScopedName);
                                referenceableItem.NotifyScopeBoundaryItemLabelChanged(referenceableItem.ItemLabel, referenceableItem.ItemLabel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writing this field directly, as subclasses can, skips the setter's comparison and
        /// successor notifications.
        /// </summary>
        protected string ScopedNamePrefixBackingStore = null;
        /// <summary>
        /// These four events are raised only through the protected On... methods below, and each is
        /// raised only when it has subscribers.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs>
            ItemLabelChanged;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;
        #endregion
        #region "Vulcan Framework Methods"
        /// <summary>
        /// Records that frameworkItem refers to this item through propertyName. The reference is
        /// added only if no equal reference is already in the set, and ReferenceCount is then
        /// synced to the set size.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Reference(IFrameworkItem frameworkItem, string propertyName)
        {
            FrameworkItemReference frameworkItemReference = new FrameworkItemReference(frameworkItem, propertyName, this);

            if (!this.References.Contains(frameworkItemReference))
            {
                this.References.Add(frameworkItemReference);
                this.ReferenceCount = this.References.Count;
                return true;
            }

            return true;
        }
        /// <summary>
        /// Removes the one reference that matches both the item and the property. A null item or
        /// property returns false without touching the set. ReferenceCount is resynced even when
        /// nothing was removed, and the setter stays silent in that case.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Unreference(IFrameworkItem frameworkItem, string propertyName)
        {
            if (frameworkItem != null && propertyName != null)
            {
                FrameworkItemReference frameworkItemReference = new FrameworkItemReference(frameworkItem, propertyName, this);
                bool returnValue = this.References.Remove(frameworkItemReference);
                this.ReferenceCount = this.References.Count;
                return returnValue;
            }

            return false;
        }
        /// <summary>
        /// Removes every reference whose referencing item is frameworkItem, whatever property it
        /// came through. For example, two references from the same item through different
        /// properties are both dropped and ReferenceCount falls by two. Returns true if at least
        /// one entry was removed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Unreference(IFrameworkItem frameworkItem)
        {
            if (frameworkItem != null)
            {
                bool returnValue = false;

                // A snapshot list is iterated, because removing entries from the HashSet while
                // enumerating that same set would throw.
                foreach (FrameworkItemReference frameworkItemReference in new List<FrameworkItemReference>(this.References))
                {
                    if (frameworkItemReference.ReferencingItem == frameworkItem && frameworkItemReference.ReferencedItem == this)
                    {
                        // Remove is placed first in the expression so it always runs, and its
                        // result is then combined with the earlier results.
                        returnValue = this.References.Remove(frameworkItemReference) || returnValue;
                    }
                }

                this.ReferenceCount = this.References.Count;
                return returnValue;
            }

            return false;
        }
        /// <summary>
        /// Registers this item in its provider's symbol table. When either the provider or its
        /// table is missing, nothing is added and false is returned.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool DefineSymbol()
        {
            if (this.SymbolTableProvider != null && this.SymbolTableProvider.SymbolTable != null)
            {
                this.SymbolTableProvider.SymbolTable.Add(this);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Detaches this item in a fixed order. Incoming references are redirected to null first,
        /// then references held by this item's defined successors are dropped from their targets,
        /// and only then is the item removed from the symbol table. Returns the symbol table's
        /// Remove result, or false when there is no table.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Undefine()
        {
            bool symbolTableTestReturnValue = false;

            // A snapshot is iterated so that changes to References made while redirecting cannot
            // break the loop.
            foreach (Engine.Binding.FrameworkItemReference frameworkItemReference in
                     new List<Engine.Binding.FrameworkItemReference>(this.References))
            {
                frameworkItemReference.RedirectReference(null);
            }

            foreach (
                Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, String, IReferenceableItem> maybeReality in
                    this
                        .GetAllItemsReferencedByDefinedSuccessors
                        ())
            {
                // Item3 is the referenced item, Item1 the referencing item and Item2 the property
                // name, matching the Unreference(item, propertyName) parameters.
                maybeReality.Item3.Unreference(maybeReality.Item1, maybeReality.Item2);
            }

            if (SymbolTableProvider != null && SymbolTableProvider.SymbolTable != null)
            {
                symbolTableTestReturnValue = SymbolTableProvider.SymbolTable.Remove(this);
            }

            RemoveUnboundReferencesBoundToDescendents();
            return symbolTableTestReturnValue;
        }

        private void RemoveUnboundReferencesBoundToDescendents()
        {
            UnboundReferences newUnboundReferences = null; 

            if (newUnboundReferences != null)
            {
                // get a list with a copy of the bindings, not a reference to the live binding table.
                // iterating directly on live bindings opens us to handling a "Collection changed"
                // exception if the underlying collection changes during our iteration; not safe
                foreach (BindingItem bindingItem in newUnboundReferences.ToList())
                {
                    // we want to look at our unbound items to see if they are being bound to an item
                    // that is (or descends) from us. If it does, clear out the binding, because we
                    // have been undefined and need to be treated like an item that no longer exists.
                    IFrameworkItem boundItemTreeIter = bindingItem.ParentItem;
                    while (boundItemTreeIter != null)
                    {
                        if (boundItemTreeIter == this)
                        {
                            newUnboundReferences.Remove(bindingItem);
                            break;
                        }
                        boundItemTreeIter = boundItemTreeIter.ParentItem;
                    }
                }
            }
        }
        /// <summary>
        /// Called by an enclosing scope boundary. This item's name is appended to the boundary's
        /// old and new scoped names; for example, "Pkg" to "Pkg2" with Name "T" becomes "Pkg.T" to
        /// "Pkg2.T".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
        {
            string fullNameSuffix = "." + Name;
            this.OnScopedNameChanged(oldScopedName + fullNameSuffix, newScopedName + fullNameSuffix);
        }
        /// <summary>
        /// The common path for any scoped-name change. The symbol table entry is updated first,
        /// then the generic property change and the ScopedNameChanged event are raised, and finally
        /// a scope boundary cascades the change to its imported scope children.
        /// </summary>
        protected void OnScopedNameChanged(string oldValue, string newValue)
        {
            var symbolTableProvider = this.SymbolTableProvider;
            if (symbolTableProvider != null
                &&
                symbolTableProvider.SymbolTable != null)
            {
                symbolTableProvider.SymbolTable.NotifyScopedNameChanged(this);
            }
            
            this.VulcanOnPropertyChanged("ScopedName", oldValue, newValue);
            
            if (this.ScopedNameChanged != null)
            {
                this.ScopedNameChanged(this, new VulcanPropertyChangedEventArgs("ScopedName", oldValue, newValue));
            }
            
            // Now tell this components descendents their scoped names have changed.
            if (this is IScopeBoundary && (this as IScopeBoundary).ImportedScopeChildren != null)
            {
                var scopeBoundary = this as IScopeBoundary;
                if (scopeBoundary != null && scopeBoundary.ImportedScopeChildren != null)
                {
                    // Each imported child receives this boundary's old and new values and builds
                    // its own full name by appending its Name.
                    foreach (IReferenceableItem referenceableItem in scopeBoundary.ImportedScopeChildren)
                    {
                        referenceableItem.NotifyScopeBoundaryScopedNameChanged(oldValue, this.ScopedName);
                        referenceableItem.NotifyScopeBoundaryItemLabelChanged(oldValue, this.ItemLabel);
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same name suffixing as the scoped-name notification, but to item labels.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void NotifyScopeBoundaryItemLabelChanged(string oldItemLabel, string newItemLabel)
        {
            string fullNameSuffix = "." + Name;
            this.OnItemLabelChanged(oldItemLabel + fullNameSuffix, newItemLabel + fullNameSuffix);
        }
        /// <summary>
        /// Mirrors OnScopedNameChanged: symbol table first, then the generic property change, then
        /// ItemLabelChanged. Unlike that method, it does not cascade to children.
        /// </summary>
        protected void OnItemLabelChanged(string oldValue, string newValue)
        {
            var symbolTableProvider = this.SymbolTableProvider;
            if (symbolTableProvider != null && symbolTableProvider.SymbolTable != null)
            {
                symbolTableProvider.SymbolTable.NotifyItemLabelChanged(this);
            }
            
            VulcanOnPropertyChanged("ItemLabel", oldValue, newValue);
            
            if (this.ItemLabelChanged != null)
            {
                this.ItemLabelChanged(this, new VulcanPropertyChangedEventArgs("ItemLabel", oldValue, newValue));
            }
        }
        /// <summary>
        /// NameChanging and NameChanged are raised by the Name setter only, and only when the
        /// change infrastructure is enabled and the value differs.
        /// </summary>
        protected void OnNameChanging(String oldValue, String newValue)
        {
            if (this.NameChanging != null)
            {
                this.NameChanging(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
        }
        protected void OnNameChanged(String oldValue, String newValue)
        {
            if (this.NameChanged != null)
            {
                this.NameChanged(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
        }
        /// <summary>
        /// Wraps the handler in a weak listener, keeps the wrapper in the local list and registers
        /// it with ScopedNameChangedEventManager for source. Nothing happens while the change
        /// infrastructure is disabled. Adding the same source and handler twice creates two
        /// wrappers.
        /// </summary>
        protected void AddScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                return;
            }
            
            if (_scopedNameChangedListeners == null)
            {
                _scopedNameChangedListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();
            }
            
            WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> weakEventListener = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);
            _scopedNameChangedListeners.Add(weakEventListener);
            ScopedNameChangedEventManager.AddListener(source, weakEventListener);
        }
        /// <summary>
        /// Finds the most recently added wrapper with the same source and handler and unregisters
        /// it from the event manager. One call removes one wrapper, so a pair added twice needs two
        /// calls. Nothing happens when the infrastructure is disabled or nothing was ever added.
        /// </summary>
        protected void RemoveScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
        {
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure || this._scopedNameChangedListeners == null)
            {
                return;
            }
            
            var listenerToRemove = _scopedNameChangedListeners.LastOrDefault(
                l => l.Source == source && l.Handler == handler);

            if (listenerToRemove != null)
            {
                _scopedNameChangedListeners.Remove(listenerToRemove);
                ScopedNameChangedEventManager.RemoveListener(source, listenerToRemove);
            }
        }
        /// <summary>
        /// The Name attribute is handled here and goes through the Name setter, so the read-only
        /// and notification rules apply while parsing. The attribute is annotated with this item
        /// and the string "Name", tying the source XML back to the property. Any other attribute
        /// goes to the base parser.
        /// </summary>
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Name")
            {
                Name = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Name");
                return;
            }
            
            base.ParseAttribute(attribute, context);
        }
        
        /// <summary>
        /// The default for Name is null; every other property name defers to ProjectBaseItem.
        /// </summary>
        public new static object GetDefaultValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Name":
                    return NameDefaultValue;
                default:
                    return ProjectBaseItem.GetDefaultValue(propertyName);
            }
        }
        public static string NameDefaultValue
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Casts the untyped default to T. A null default with a non-nullable value type for T
        /// throws when unboxed.
        /// </summary>
        public new static T GetDefaultValue<T>(string propertyName)
        {
            return (T)NamedCoreFrameworkItem.GetDefaultValue(propertyName);
        }
        /// <summary>
        /// Writes this item as a single XML element: the opening tag with its attributes, an
        /// optional default namespace, then either a self-closing tag or child content at one more
        /// indent level followed by the closing tag.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, Int32 indentCount, bool includeDefaultNamespace)
        {
            String elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            GetBimlAttributeFragment(builder);
            
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"");
            }
            
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
                GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", elementName);
            }
        }

        /// <summary>
        /// The base attributes are written first. Name is written only when it is non-null and is
        /// escaped for an attribute, so an empty name still produces Name="".
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            if (Name != null)
            {
                builder.Append(" Name=\"{0}\"", UnencodedXml.EscapeXmlAttribute(Name == null ? String.Empty : Name.ToString()));
            }
        }
        #endregion

        #region "explicit interface implementations"
        /// <summary>
        /// Explicit interface member that forwards to the class's own ForceNotifyPropertyChanged.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            ForceNotifyPropertyChanged(propertyName);
        }
        #endregion
    }
}
