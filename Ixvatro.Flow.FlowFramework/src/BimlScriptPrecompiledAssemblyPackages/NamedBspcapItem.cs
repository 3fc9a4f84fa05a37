/*
 * Models a named item in the precompiled-assembly-package tree that carries Name, Description,
 * DisplayName and IsDocumentationVisible, and keeps them consistent across XML parsing, Biml
 * fragment output, JSON output, duplication and structural comparison. Setting Name raises its
 * change events in a fixed order, tells the symbol table through OnScopedNameChanged and, when the
 * item is itself a scope boundary, pushes the new scoped name and item label down to its defined
 * successors. Incoming references from other items live in References, with ReferenceCount
 * mirroring its size, and Undefine redirects them before removing the item from the symbol table.
 * The Name set counter feeds Validate, which reports an error when Name was never assigned. Copy,
 * merge and incremental XML emission throw instead of running.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;

using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using System.Linq;

namespace Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages
{
    /// <summary>
    /// Named, referenceable item built on BspcapItem; its ScopedName is the bare Name, and the
    /// scope-related members below add '.' plus Name to a boundary's scoped name when notifying.
    /// </summary>
    public class NamedBspcapItem : BspcapItem, IReferenceableItem
    {
        private string _name;
        /// <summary>
        /// Stays false until the first Name assignment made with change events enabled, so that
        /// first assignment runs the full notification path even when the value equals the current
        /// field (for example, null assigned over the initial null).
        /// </summary>
        private bool __isNotFirstSet__name;
        /// <summary>
        /// Counts every Name assignment that passes the read-only gate, including repeats of the
        /// same value; Validate treats a count below 1 as a missing required Name.
        /// </summary>
        private int _countSetName;
        private string _description;
        /// <summary>
        /// Becomes true only when a set actually changes Description; assigning the value already
        /// held leaves it untouched.
        /// </summary>
        private bool _isDescriptionExplicitlySet;
        private int _countSetDescription;
        private string _displayName;
        /// <summary>
        /// Becomes true only when a set actually changes DisplayName.
        /// </summary>
        private bool _isDisplayNameExplicitlySet;
        private int _countSetDisplayName;
        private bool _isDocumentationVisible;
        /// <summary>
        /// Becomes true only when a set actually changes IsDocumentationVisible away from its
        /// current value.
        /// </summary>
        private bool _isIsDocumentationVisibleExplicitlySet;
        private int _countSetIsDocumentationVisible;
        /// <summary>
        /// Created lazily by AddScopedNameChangedEventListener; it keeps each weak listener
        /// instance so RemoveScopedNameChangedEventListener can hand the same object back to the
        /// event manager.
        /// </summary>
        private System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem,Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs>> _scopedNameChangedListeners;
        /// <summary>
        /// Cached size of References, refreshed by Reference and both Unreference overloads.
        /// </summary>
        private int _referenceCount;
        /// <summary>
        /// Backing field for ScopedNamePrefix; subclasses can write it directly, bypassing the
        /// successor notifications in the property setter.
        /// </summary>
        protected string ScopedNamePrefixBackingStore;
        
        #region Constructors
        
        public NamedBspcapItem(IFrameworkItem parentItem) : 
                base(parentItem)
        {
            // Runs before any parsing or property assignment, so References exists for the
            // reference methods and IsDocumentationVisible starts at its default of true without
            // raising events or touching set counters.
            this.InitializeAstNode();
        }
        #endregion
        #region Properties
        #region ScopedName
        /// <summary>
        /// The scoped name which uniquely identifies this item.
        /// </summary>
        public string ScopedName
        {
            get
            {
                // No scope boundary or prefix is combined here; the scoped name is exactly the
                // current Name, including null.
                return this.Name;
            }
        }
        
        protected string BuildScopedName(string name)
        {
            // Returns its argument unchanged; no prefix or separator is added.
            return name;
        }
        #endregion // ScopedName
        #region Name
        /// <summary>
        /// Maps Name to an XML attribute named "Name" in the definition role; ParseAttribute and
        /// GetBimlAttributeFragment read and write that same attribute.
        /// </summary>
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("Name", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute, false)]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // A value equal to the single-character sentinel compared here is turned into an
                // empty string before any other check, so the stored Name never equals that
                // sentinel.
                if (value == "\u0008")
                {
                    value = string.Empty;
                }
                // When the item is read-only and the global override is off, the assignment is
                // dropped silently: no counter increment, no events and no exception.
                if (((Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) || (this.IsAstNodeReadOnly == false)))
                {
                    // Counted before the equality check, so setting Name to the value it already
                    // holds still satisfies Validate.
                    this._countSetName = (this._countSetName + 1);
                    // With the change infrastructure disabled, the value is stored and the setter
                    // returns without events, symbol table updates or successor notifications; the
                    // first-set flag stays false, so a later set with events enabled still
                    // notifies.
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._name = value;
                        return;
                    }
                    // Proceeds when the value differs, or when this is the first notifying set;
                    // for a fresh item, assigning null still passes because the first-set flag is
                    // false.
                    if (((this._name != value) 
                                || (this.__isNotFirstSet__name == false)))
                    {
                        this.__isNotFirstSet__name = true;
                        // ScopedName and ItemLabel derive from Name, so their old values must be
                        // captured before the field is overwritten a few lines below.
                        string oldName = this._name;
                        string oldScopedName = this.ScopedName;
                        string oldItemLabel = this.ItemLabel;
                        // NameChanging handlers run while the old Name is still stored and
                        // readable.
                        this.OnNameChanging(oldName, value);
                        Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences multiProvider = null;
                        this._name = value;
                        this.VulcanOnPropertyChanged("Name", oldName, this._name);
                        // Updates the symbol table entry, raises the ScopedName property change
                        // and event, and forwards the rename to imported scope children when this
                        // item is a scope boundary.
                        this.OnScopedNameChanged(oldScopedName, this.ScopedName);
                        // Only scope boundaries propagate to their defined successors; each
                        // successor appends '.' plus its own Name. Example: renaming boundary "A"
                        // to "B" makes successor "X" report "A.X" changing to "B.X".
                        if ((this is IScopeBoundary))
                        {
                            foreach (Ixvatro.Flow.FlowFramework.Model.IFrameworkItem successor in this.AllDefinedSuccessors(false))
                            {
                                Ixvatro.Flow.FlowFramework.Model.IReferenceableItem tmpReferenceable2 = (successor as Ixvatro.Flow.FlowFramework.Model.IReferenceableItem);
                                if ((tmpReferenceable2 != null))
                                {
                                    tmpReferenceable2.NotifyScopeBoundaryScopedNameChanged(oldScopedName, this.ScopedName);
                                    tmpReferenceable2.NotifyScopeBoundaryItemLabelChanged(oldItemLabel, this.ItemLabel);
                                }
                            }
                        }
                        // NameChanged fires last among the events, after the symbol table and
                        // successors already reflect the new name.
                        this.OnNameChanged(oldName, this._name);
                        // The notification target gets three separate singleton notifications,
                        // because ScopedName and ItemLabel change together with Name.
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Name"));
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ScopedName"));
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ItemLabel"));
                        }
                        if (((multiProvider != null) 
                                    && (this.SymbolTableProvider != null)))
                        {
                            multiProvider.ResolveAll(this.SymbolTableProvider.SymbolTable);
                        }
                    }
                }
            }
        }
        #endregion // Name
        #region Description
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("Description", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Child, false)]
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                // Same read-only gate as Name: when blocked, the assignment is ignored without
                // counting.
                if (((Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetDescription = (this._countSetDescription + 1);
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // In the disabled-infrastructure path, the explicit flag is set only on a
                        // real change, but the value is written either way.
                        if ((this._description != value))
                        {
                            this._isDescriptionExplicitlySet = true;
                        }
                        this._description = value;
                        return;
                    }
                    // Assigning the current value does nothing beyond the counter increment above:
                    // no flag change and no events.
                    if ((this._description != value))
                    {
                        string oldValue = this._description;
                        // The field is updated before the change is raised, so handlers reading
                        // Description see the new value.
                        this._description = value;
                        this._isDescriptionExplicitlySet = true;
                        this.VulcanOnPropertyChanged("Description", oldValue, this._description);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Description"));
                        }
                    }
                }
            }
        }
        #endregion // Description
        #region DisplayName
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("DisplayName", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute, false)]
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                // DisplayName follows the same gate, counting, flag and notification sequence as
                // Description.
                if (((Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetDisplayName = (this._countSetDisplayName + 1);
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // Flag changes only on a real change; the store below happens regardless.
                        if ((this._displayName != value))
                        {
                            this._isDisplayNameExplicitlySet = true;
                        }
                        this._displayName = value;
                        return;
                    }
                    // Equal values raise nothing, so repeated parses of the same DisplayName are
                    // quiet.
                    if ((this._displayName != value))
                    {
                        string oldValue = this._displayName;
                        this._displayName = value;
                        this._isDisplayNameExplicitlySet = true;
                        this.VulcanOnPropertyChanged("DisplayName", oldValue, this._displayName);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayName"));
                        }
                    }
                }
            }
        }
        #endregion // DisplayName
        #region IsDocumentationVisible
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBinding("IsDocumentationVisible", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Definition, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute, false)]
        public bool IsDocumentationVisible
        {
            get
            {
                return this._isDocumentationVisible;
            }
            set
            {
                // Same gate and sequence as the string properties, applied to a bool whose initial
                // value comes from InitializeAstNode.
                if (((Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems == true) 
                            || (this.IsAstNodeReadOnly == false)))
                {
                    this._countSetIsDocumentationVisible = (this._countSetIsDocumentationVisible + 1);
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // Setting true over the default true leaves the explicit flag false, so an
                        // explicit true is not distinguished from the default.
                        if ((this._isDocumentationVisible != value))
                        {
                            this._isIsDocumentationVisibleExplicitlySet = true;
                        }
                        this._isDocumentationVisible = value;
                        return;
                    }
                    // Only a real change raises VulcanOnPropertyChanged and notifies the target.
                    if ((this._isDocumentationVisible != value))
                    {
                        bool oldValue = this._isDocumentationVisible;
                        this._isDocumentationVisible = value;
                        this._isIsDocumentationVisibleExplicitlySet = true;
                        this.VulcanOnPropertyChanged("IsDocumentationVisible", oldValue, this._isDocumentationVisible);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsDocumentationVisible"));
                        }
                    }
                }
            }
        }
        #endregion // IsDocumentationVisible
        #endregion
        #region Methods
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names are matched with case-sensitive string equality; unknown names, including
            // other casings, fall through to the base lookup.
            if ((propertyName == "Name"))
            {
                return this.Name;
            }
            if ((propertyName == "Description"))
            {
                return this.Description;
            }
            if ((propertyName == "DisplayName"))
            {
                return this.DisplayName;
            }
            if ((propertyName == "IsDocumentationVisible"))
            {
                // Returns the bool boxed as an object.
                return this.IsDocumentationVisible;
            }
            return base.GetPropertyValue(propertyName);
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void CopyFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences)
        {
            // This type does not support CopyFrom and always throws; Duplicate and DuplicateInto
            // are the supported way to clone.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support objec" +
                    "t copying.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void MergeFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // MergeFrom always throws for this type.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support objec" +
                    "t merging.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action)
        {
            // Incremental XML emission for an action always throws; full output goes through
            // GetBimlFragment.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incre" +
                    "mental XML emission.");
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Per-property incremental emission always throws.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incre" +
                    "mental XML emission.");
        }
        
        private void InitializeAstNode()
        {
            // Reference, both Unreference overloads and Undefine use this set without a null
            // check, so it must be created here at construction.
            this.References = new System.Collections.Generic.HashSet<Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference>();
            this._isDocumentationVisible = true;
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void Validate(Ixvatro.Flow.FlowFramework.Validation.ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only Name is required, and the check uses the set counter rather than the value, so
            // an explicit Name of "" or null still passes; a parse without a Name attribute leaves
            // the count at 0 and reports the error.
            if ((this._countSetName < 1))
            {
                // The message uses ItemLabel to identify the item in the report.
                validationReporter.Report(this, "Name", Ixvatro.Flow.FlowFramework.Severity.Error, Ixvatro.Flow.FlowFramework.Validation.ValidationCode.ErrorRequiredPropertyNotSpecified, ("Required property \'Name\' was not supplied for \'" 
                                + (this.ItemLabel + "\'.")), "Supply a value for \'Name\'.");
            }
        }
        
        public override System.Collections.Generic.IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries()
        {
            // Always a single-element list holding the current ScopeBoundary, which may be null.
            return new System.Collections.Generic.List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary>() {
                        this.ScopeBoundary};
        }
        
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate()
        {
            // Keeps the duplicate under the same parent as the source.
            return this.Duplicate(this.ParentItem);
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // Reuses the caller's mapping so items already duplicated elsewhere resolve to the
            // same copies.
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }
        
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            // Starts a fresh source-to-duplicate mapping for a standalone duplication.
            return this.Duplicate(parentItem, new System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>());
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with source-to-duplicate entries; the indexer lines below
            // require an entry for this item, otherwise the Dictionary indexer throws
            // KeyNotFoundException.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Copies property values into the duplicate found in the mapping, then returns that
            // same duplicate.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // Base state is copied first; the null and type checks come after the base call has
            // already run.
            base.DuplicateInto(targetItem, duplicateMapping);
            if ((targetItem == null))
            {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
            // Accepts this type or any subclass; anything else throws an ArgumentException.
            if (typeof(NamedBspcapItem).IsAssignableFrom(targetItem.GetType()))
            {
                NamedBspcapItem tar = ((NamedBspcapItem)(targetItem));
                // Values go through the target's setters, so its read-only gate, set counters and
                // change events apply, and setting Name on a scope boundary notifies the target's
                // successors.
                tar.Name = this.Name;
                tar.Description = this.Description;
                tar.DisplayName = this.DisplayName;
                tar.IsDocumentationVisible = this.IsDocumentationVisible;
            }
            else
            {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            // Creates an empty item under the given parent carrying only the XML property and
            // element names; DuplicateInto fills in the values later.
            NamedBspcapItem duplicate = new NamedBspcapItem(parentItem);
            duplicate.XmlMapping.PropertyName = this.XmlMapping.PropertyName;
            duplicate.XmlMapping.XmlElementName = this.XmlMapping.XmlElementName;
            return duplicate;
        }
        #endregion
        #region Json Serialization
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, System.Collections.Generic.Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The base writes its members first and updates includeLeadingComma by reference, so
            // each field below knows whether it needs a leading comma.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // ScopedName is written only on request, placed between quotes exactly as returned by
            // the getter.
            if (includeScopedName)
            {
                builder.AppendFormat("{0}\"{1}\": \"{2}\"", (includeLeadingComma ? "," : string.Empty), (camelCaseNames ? "scopedName" : "ScopedName"), this.ScopedName);
                includeLeadingComma = true;
            }
            // Null strings are skipped unless includeNullValues is set, in which case the literal
            // null is written; other values pass through JsonEscape and are quoted, and
            // Description and DisplayName below follow the same rule.
            if (((this.Name != null) 
                        || includeNullValues))
            {
                builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma ? "," : string.Empty), (camelCaseNames ? "name" : "Name"), (this.Name == null ? "null" : ("\"" + (Ixvatro.Utility.Online.JsonExtensions.JsonEscape(this.Name.ToString()) + "\""))));
                includeLeadingComma = true;
            }
            if (((this.Description != null) 
                        || includeNullValues))
            {
                builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma ? "," : string.Empty), (camelCaseNames ? "description" : "Description"), (this.Description == null ? "null" : ("\"" + (Ixvatro.Utility.Online.JsonExtensions.JsonEscape(this.Description.ToString()) + "\""))));
                includeLeadingComma = true;
            }
            if (((this.DisplayName != null) 
                        || includeNullValues))
            {
                builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma ? "," : string.Empty), (camelCaseNames ? "displayName" : "DisplayName"), (this.DisplayName == null ? "null" : ("\"" + (Ixvatro.Utility.Online.JsonExtensions.JsonEscape(this.DisplayName.ToString()) + "\""))));
                includeLeadingComma = true;
            }
            // The default true is omitted unless includeDefaultValues is set, while false is
            // always written; ToLowerInvariant turns bool.ToString output "False" into the JSON
            // literal false.
            if (((this.IsDocumentationVisible != true) 
                        || includeDefaultValues))
            {
                builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma ? "," : string.Empty), (camelCaseNames ? "isDocumentationVisible" : "IsDocumentationVisible"), this.IsDocumentationVisible.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
        }
        #endregion // Json Serialization
        #region Reflection Information
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only single-segment inputs are matched here; any path containing '/' goes straight
            // to the base lookup.
            if ((input.IndexOf("/", System.StringComparison.Ordinal) < 0))
            {
                if ((input == "Name"))
                {
                    return typeof(NamedBspcapItem).GetProperty("Name");
                }
                if ((input == "Description"))
                {
                    return typeof(NamedBspcapItem).GetProperty("Description");
                }
                if ((input == "DisplayName"))
                {
                    return typeof(NamedBspcapItem).GetProperty("DisplayName");
                }
                if ((input == "IsDocumentationVisible"))
                {
                    return typeof(NamedBspcapItem).GetProperty("IsDocumentationVisible");
                }
            }
            // Unmatched names and multi-segment paths resolve through BspcapItem.
            return BspcapItem.GetReflectionInfoFromXmlParsePath(input);
        }
        
        
        /// <summary>Returns the potential parent properties of this object.</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static new System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // No parent properties are declared at this level, so the result is always empty.
            List<PropertyInfo> tmpPotentialParentProperties = new List<PropertyInfo>();
            return tmpPotentialParentProperties;
        }
        #endregion // Reflection Information
        #region IStructuralEquatable
        
        public override bool StructureEquals(object value)
        {
            // Null or any object that is not a NamedBspcapItem compares unequal.
            NamedBspcapItem tmpValue = (value as NamedBspcapItem);
            if ((tmpValue != null))
            {
                return this.StructureEquals(tmpValue);
            }
            return false;
        }
        
        private bool StructureEquals(NamedBspcapItem value)
        {
            // Base members are compared first; then Description, DisplayName and
            // IsDocumentationVisible in turn, each with ordinary equality. Name is not among the
            // fields compared here.
            if ((base.StructureEquals(value) == false))
            {
                return false;
            }
            if ((this.Description != value.Description))
            {
                return false;
            }
            if ((this.DisplayName != value.DisplayName))
            {
                return false;
            }
            if ((this.IsDocumentationVisible != value.IsDocumentationVisible))
            {
                return false;
            }
            return true;
        }
        #endregion // IStructuralEquatable
        #region IFrameworkItem Properties and Events
        
        /// <summary>
        /// Hides the base static member so code that names this type directly gets its own type
        /// name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get
            {
                return "NamedBspcapItem";
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                // Instance access routes to the static value, so both always agree.
                return NamedBspcapItem.FriendlyTypeNameStatic;
            }
        }
        #endregion // IFrameworkItem Properties and Events
        #region INamedItem
        #region Events
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public event System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> ScopedNameChanged;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public event System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> ItemLabelChanged;
        
        /// <summary>
        /// Raised by OnNameChanging before the Name field changes.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public event System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> NameChanging;
        
        /// <summary>
        /// Raised by OnNameChanged after the Name field, the symbol table and any successors are
        /// updated.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public event System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> NameChanged;
        #endregion // Events
        #region Properties
        #region ScopeBoundary
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IScopeBoundary ScopeBoundary
        {
            get
            {
                return base.ScopeBoundary;
            }
            // Only a different boundary triggers work; each boundary must implement
            // IScopedNameIndexable, otherwise the casts below throw InvalidCastException.
            protected set
            {
                Ixvatro.Flow.FlowFramework.Model.IScopeBoundary oldValue = base.ScopeBoundary;
                if ((oldValue != value))
                {
                    base.ScopeBoundary = value;
                    // Example: old boundary with scoped name "Pkg" and Name "X" gives "Pkg.X"; a
                    // null boundary gives just "X".
                    string oldScopedName = ((oldValue == null) ? this.Name : ((Ixvatro.Utility.Collections.IScopedNameIndexable)(oldValue)).ScopedName + "." + this.Name);
                    string newScopedName = ((value == null) ? this.Name : ((Ixvatro.Utility.Collections.IScopedNameIndexable)(value)).ScopedName + "." + this.Name);
                    // Successors are notified only when the combined scoped name actually changes.
                    if ((oldScopedName != newScopedName))
                    {
                        foreach (var idx in this.AllDefinedSuccessors())
                        {
                            Ixvatro.Flow.FlowFramework.Model.IReferenceableItem referenceable = (idx as Ixvatro.Flow.FlowFramework.Model.IReferenceableItem);
                            if ((referenceable != null))
                            {
                                // Both arguments are the successor's current ScopedName and
                                // ItemLabel; the notify methods append '.' plus the successor's
                                // Name to each before raising.
                                referenceable.NotifyScopeBoundaryScopedNameChanged(referenceable.ScopedName, referenceable.ScopedName);
                                referenceable.NotifyScopeBoundaryItemLabelChanged(referenceable.ItemLabel, referenceable.ItemLabel);
                            }
                        }
                    }
                }
            }
        }
        #endregion // ScopeBoundary
        #region ScopedNamePrefix
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string ScopedNamePrefix
        {
            get
            {
                return this.ScopedNamePrefixBackingStore;
            }
            protected set
            {
                // Only a change in the stored prefix starts the comparison and any successor
                // notifications.
                if ((this.ScopedNamePrefixBackingStore != value))
                {
                    // When a prefix is stored, the left side of ?? is non-null, so the old value
                    // is the prefix itself; with no prefix it is Name. Example: a stored prefix
                    // "P" gives "P", and null gives the Name.
                    string oldScopedName = ((this.ScopedNamePrefixBackingStore != null) ? (this.ScopedNamePrefixBackingStore ?? (string.Empty + "." + this.Name)) : this.Name);
                    this.ScopedNamePrefixBackingStore = value;
                    // Computed the same way from the new value, after it has been stored.
                    string newScopedName = ((value != null) ? (this.ScopedNamePrefixBackingStore ?? (string.Empty + "." + this.Name)) : this.Name);
                    if ((oldScopedName != newScopedName))
                    {
                        foreach (var idx in this.AllDefinedSuccessors())
                        {
                            Ixvatro.Flow.FlowFramework.Model.IReferenceableItem referenceable = (idx as Ixvatro.Flow.FlowFramework.Model.IReferenceableItem);
                            if ((referenceable != null))
                            {
                                referenceable.NotifyScopeBoundaryScopedNameChanged(referenceable.ScopedName, referenceable.ScopedName);
                                referenceable.NotifyScopeBoundaryItemLabelChanged(referenceable.ItemLabel, referenceable.ItemLabel);
                            }
                        }
                    }
                }
            }
        }
        #endregion // ScopedNamePrefix
        #endregion // Properties
        #region Event Raisers
        
        /// <summary>
        /// Order: the symbol table is told first, then the ScopedName property change, then the
        /// ScopedNameChanged event, then imported scope children, so handlers run after the table
        /// already reflects the change.
        /// </summary>
        protected void OnScopedNameChanged(string oldValue, string newValue)
        {
            Ixvatro.Flow.FlowFramework.Model.ISymbolTableProvider symbolTableProvider = this.SymbolTableProvider;
            // Without a provider or table, the symbol table step is skipped and only the events
            // run.
            if (((symbolTableProvider != null) 
                        && (symbolTableProvider.SymbolTable != null)))
            {
                symbolTableProvider.SymbolTable.NotifyScopedNameChanged(this);
            }
            this.VulcanOnPropertyChanged("ScopedName", oldValue, newValue);
            if ((this.ScopedNameChanged != null))
            {
                this.ScopedNameChanged(this, new Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs("ScopedName", oldValue, newValue));
            }
            Ixvatro.Flow.FlowFramework.Model.IScopeBoundary scopeBoundary = (this as Ixvatro.Flow.FlowFramework.Model.IScopeBoundary);
            if (((scopeBoundary != null) 
                        && (scopeBoundary.ImportedScopeChildren != null)))
            {
                // Each imported child receives the old and new boundary names and appends '.' plus
                // its own Name to both.
                foreach (Ixvatro.Flow.FlowFramework.Model.IReferenceableItem importedScopeChild in scopeBoundary.ImportedScopeChildren)
                {
                    importedScopeChild.NotifyScopeBoundaryScopedNameChanged(oldValue, this.ScopedName);
                    importedScopeChild.NotifyScopeBoundaryItemLabelChanged(oldValue, this.ItemLabel);
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
        {
            // Example: boundary "Pkg" renamed "Pkg2" with this Name "X" raises "Pkg.X" changing to
            // "Pkg2.X"; a null Name yields a suffix of just ".".
            string suffix = "." + this.Name;
            this.OnScopedNameChanged((oldScopedName + suffix), (newScopedName + suffix));
        }
        
        /// <summary>
        /// Mirrors OnScopedNameChanged for the item label: symbol table first, then the property
        /// change, then the event; it does not visit imported children.
        /// </summary>
        protected void OnItemLabelChanged(string oldValue, string newValue)
        {
            Ixvatro.Flow.FlowFramework.Model.ISymbolTableProvider symbolTableProvider = this.SymbolTableProvider;
            if (((symbolTableProvider != null) 
                        && (symbolTableProvider.SymbolTable != null)))
            {
                symbolTableProvider.SymbolTable.NotifyItemLabelChanged(this);
            }
            this.VulcanOnPropertyChanged("ItemLabel", oldValue, newValue);
            if ((this.ItemLabelChanged != null))
            {
                this.ItemLabelChanged(this, new Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs("ItemLabel", oldValue, newValue));
            }
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void NotifyScopeBoundaryItemLabelChanged(string oldItemLabel, string newItemLabel)
        {
            // Same suffix rule as the scoped name: '.' plus this item's Name is appended to both
            // labels.
            string suffix = "." + this.Name;
            this.OnItemLabelChanged((oldItemLabel + suffix), (newItemLabel + suffix));
        }
        #endregion // Event Raisers
        #endregion // INamedItem
        #region NamedBspcapItem Properties and Events
        #region Events
        
        protected void OnNameChanging(string oldValue, string newValue)
        {
            // Raised only when handlers are attached; no args object is created otherwise.
            if ((this.NameChanging != null))
            {
                this.NameChanging(this, new Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
        }
        
        protected void OnNameChanged(string oldValue, string newValue)
        {
            if ((this.NameChanged != null))
            {
                this.NameChanged(this, new Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
        }
        #endregion // Events
        #region ReferenceCount
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int ReferenceCount
        {
            get
            {
                return this._referenceCount;
            }
            // No read-only gate or notification target here; only a real change raises
            // VulcanOnPropertyChanged.
            set
            {
                if ((this._referenceCount != value))
                {
                    int oldValue = this._referenceCount;
                    this._referenceCount = value;
                    this.VulcanOnPropertyChanged("ReferenceCount", oldValue, this._referenceCount);
                }
            }
        }
        #endregion // ReferenceCount
        #region References
        
        [System.ComponentModel.Browsable(false)]
        public System.Collections.Generic.HashSet<Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference> References
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Builds a reference from the referencing item and property name to this item and adds it
        /// if absent; the result is true whether the reference was new or already present, so
        /// referencing the same item and property twice leaves a count of 1.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool Reference(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, string propertyName)
        {
            FrameworkItemReference reference = new FrameworkItemReference(frameworkItem, propertyName, this);
            if ((this.References.Contains(reference) == false))
            {
                this.References.Add(reference);
                this.ReferenceCount = this.References.Count;
                return true;
            }
            return true;
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool Unreference(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, string propertyName)
        {
            if (((frameworkItem != null) 
                        && (propertyName != null)))
            {
                FrameworkItemReference reference = new FrameworkItemReference(frameworkItem, propertyName, this);
                bool result = this.References.Remove(reference);
                this.ReferenceCount = this.References.Count;
                return result;
            }
            return false;
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool Unreference(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem)
        {
            if ((frameworkItem != null))
            {
                bool result = false;
                // Iterates over a copy because removing from a HashSet while enumerating it throws
                // InvalidOperationException.
                List<FrameworkItemReference> referencesList = new List<FrameworkItemReference>(this.References);
                foreach (var idx in referencesList)
                {
                    if (((idx.ReferencingItem == frameworkItem) 
                                && (idx.ReferencedItem == this)))
                    {
                        // The removal is evaluated first, so it runs for every match even after
                        // result is already true.
                        result = (this.References.Remove(idx) || result);
                    }
                }
                this.ReferenceCount = this.References.Count;
                return result;
            }
            return false;
        }
        #endregion // References
        #region ScopedNameChangedListeners
        
        /// <summary>
        /// Nothing is registered while the change infrastructure is disabled; otherwise the weak
        /// listener is kept locally and registered with ScopedNameChangedEventManager for the
        /// source.
        /// </summary>
        protected void AddScopedNameChangedEventListener(Ixvatro.Flow.FlowFramework.Model.IReferenceableItem source, System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> handler)
        {
            if ((Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == false))
            {
                if ((this._scopedNameChangedListeners == null))
                {
                    this._scopedNameChangedListeners = new System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem,Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs>>();
                }
                Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem,Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> listener = new Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem,Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs>(source, handler);
                this._scopedNameChangedListeners.Add(listener);
                Ixvatro.Flow.FlowFramework.EventManager.ScopedNameChangedEventManager.AddListener(source, listener);
            }
        }
        
        protected void RemoveScopedNameChangedEventListener(Ixvatro.Flow.FlowFramework.Model.IReferenceableItem source, System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> handler)
        {
            if (((Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == false) 
                        && (this._scopedNameChangedListeners != null)))
            {
                // LastOrDefault picks the most recently added listener with the same source and
                // handler, so a pair added twice needs two removals.
                Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem,Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> weakListener = Enumerable.LastOrDefault(this._scopedNameChangedListeners, (l => ((l.Source == source) 
                                    && (l.Handler == handler))));
                // A pair that was never added, or a call made while the infrastructure is
                // disabled, changes nothing.
                if ((weakListener != null))
                {
                    this._scopedNameChangedListeners.Remove(weakListener);
                    Ixvatro.Flow.FlowFramework.EventManager.ScopedNameChangedEventManager.RemoveListener(source, weakListener);
                }
            }
        }
        #endregion // ScopedNameChangedListeners
        #region Symbol Management
        
        /// <summary>
        /// Adds this item to the symbol table and returns true; returns false when no provider or
        /// table is available, in which case nothing is registered.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool DefineSymbol()
        {
            if (((this.SymbolTableProvider != null) 
                        && (this.SymbolTableProvider.SymbolTable != null)))
            {
                this.SymbolTableProvider.SymbolTable.Add(this);
                return true;
            }
            return false;
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool Undefine()
        {
            bool result = false;
            // Iterates over a copy, so the set can change while references are redirected.
            List<FrameworkItemReference> referencedRangeArray = new List<FrameworkItemReference>(this.References);
            foreach (var idx in referencedRangeArray)
            {
                idx.RedirectReference(null);
            }
            foreach (Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem,string,Ixvatro.Flow.FlowFramework.Model.IReferenceableItem> unreferenceSucessors in this.GetAllItemsReferencedByDefinedSuccessors())
            {
                // Item3 is the referenced item, Item1 the referencing item and Item2 the property
                // name, matching the Unreference(item, propertyName) overload.
                unreferenceSucessors.Item3.Unreference(unreferenceSucessors.Item1, unreferenceSucessors.Item2);
            }
            if (((this.SymbolTableProvider != null) 
                        && (this.SymbolTableProvider.SymbolTable != null)))
            {
                result = this.SymbolTableProvider.SymbolTable.Remove(this);
            }
            this.RemoveUnboundReferencesBoundToDescendents();
            return result;
        }
        
        private void RemoveUnboundReferencesBoundToDescendents()
        {
            UnboundReferences unboundReferenceLibrary = null;
            if ((unboundReferenceLibrary != null))
            {
                foreach (var idx in Enumerable.ToList(unboundReferenceLibrary))
                {
                    Ixvatro.Flow.FlowFramework.Model.IFrameworkItem ancestor = idx.ParentItem;
                    while ((ancestor != null))
                    {
                        if ((ancestor == this))
                        {
                            unboundReferenceLibrary.Remove(idx);
                            break;
                        }
                        ancestor = ancestor.ParentItem;
                    }
                }
            }
        }
        #endregion // Symbol Management
        #endregion
        #region Xml Parsing
        
        /// <summary>
        /// Attribute names are compared as unqualified XNames; each handled attribute receives two
        /// annotations, this item and the property name string, before returning, and unmatched
        /// attributes go to the base parser.
        /// </summary>
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, Ixvatro.Flow.FlowFramework.Engine.ParserContext context)
        {
            if ((attribute.Name == "DisplayName"))
            {
                // Assigned through the setter, so gating, counting and change events apply while
                // parsing.
                this.DisplayName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DisplayName");
                return;
            }
            if ((attribute.Name == "IsDocumentationVisible"))
            {
                bool tmpParsedValue;
                // bool.TryParse accepts "true" or "false" in any letter case; unparsable text such
                // as "yes" leaves the current value, yet the attribute is still annotated.
                if ((bool.TryParse(attribute.Value, out tmpParsedValue) == true))
                {
                    this.IsDocumentationVisible = tmpParsedValue;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsDocumentationVisible");
                return;
            }
            if ((attribute.Name == "Name"))
            {
                // Going through the setter applies the sentinel mapping, increments the set
                // counter used by Validate and raises the full rename notifications.
                this.Name = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Name");
                return;
            }
            base.ParseAttribute(attribute, context);
        }
        
        protected override void ParseChild(System.Xml.Linq.XElement child, Ixvatro.Flow.FlowFramework.Engine.ParserContext context)
        {
            // Only a Description element in the language's default XML namespace matches;
            // XElement.Value concatenates all descendant text.
            if ((child.Name == System.Xml.Linq.XName.Get("Description", context.LanguageSettings.DefaultXmlNamespace)))
            {
                this.Description = child.Value;
                child.AddAnnotation(this);
                child.AddAnnotation("Description");
                return;
            }
            base.ParseChild(child, context);
        }
        #endregion // Xml Parsing
        
        #region Default Values
        
        public static string NameDefaultValue
        {
            get
            {
                // Matches the initial field value, so an item with no Name is at its default.
                return null;
            }
        }
        
        public static string DescriptionDefaultValue
        {
            get
            {
                return null;
            }
        }
        
        public static string DisplayNameDefaultValue
        {
            get
            {
                return null;
            }
        }
        
        public static bool IsDocumentationVisibleDefaultValue
        {
            get
            {
                // Matches the value set in InitializeAstNode; JSON and Biml output both omit the
                // property when it equals this.
                return true;
            }
        }
        
        /// <summary>
        /// Same string dispatch as GetPropertyValue; unknown names fall back to
        /// BspcapItem.GetDefaultValue.
        /// </summary>
        public static new object GetDefaultValue(string propertyName)
        {
            if ((propertyName == "Name"))
            {
                return null;
            }
            if ((propertyName == "Description"))
            {
                return null;
            }
            if ((propertyName == "DisplayName"))
            {
                return null;
            }
            if ((propertyName == "IsDocumentationVisible"))
            {
                return true;
            }
            return BspcapItem.GetDefaultValue(propertyName);
        }
        
        public static new T GetDefaultValue<T>(string propertyName)
        {
            // A plain cast of the boxed default: a mismatched T throws InvalidCastException, and
            // asking for a value type when the default is null, such as
            // GetDefaultValue<bool>("Name"), throws NullReferenceException.
            return ((T)(NamedBspcapItem.GetDefaultValue(propertyName)));
        }
        #endregion // Default Values
        #region Xml Fragment Generation
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Writes the opening tag and attributes, adds the default namespace only on request,
            // then either self-closes when there are no child nodes or writes the children one
            // indent deeper followed by the closing tag.
            string localName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", localName);
            this.GetBimlAttributeFragment(builder);
            if ((includeDefaultNamespace == true))
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Bspcap.xsd\"");
            }
            // HasAnyBimlChildNodes must agree with GetBimlChildFragment, or an element would be
            // self-closed while having content or opened without any.
            if ((this.HasAnyBimlChildNodes() == false))
            {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            this.GetBimlChildFragment(builder, (indentCount + 1));
            builder.AppendLine(indentCount, "</{0}>", localName);
        }
        
        protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Name is always written, with null emitted as Name=""; DisplayName is written only
            // when non-null, and IsDocumentationVisible only when false, as "false".
            builder.Append(" Name=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(((this.Name == null) ? string.Empty : this.Name.ToString())));
            if ((this.DisplayName != null))
            {
                builder.Append(" DisplayName=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(((this.DisplayName == null) ? string.Empty : this.DisplayName.ToString())));
            }
            if ((this.IsDocumentationVisible == false))
            {
                builder.Append(" IsDocumentationVisible=\"{0}\"", this.IsDocumentationVisible.ToString().ToLowerInvariant());
            }
        }
        
        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
        {
            // The returned flag ends up true whatever the base call returned; Description is
            // written only when non-null, with XML text escaping.
            bool hasWrittenXmlBody = base.GetBimlChildFragment(builder, indentCount);
            hasWrittenXmlBody = true;
            if ((this.Description != null))
            {
                builder.AppendLine(indentCount, "<Description>{0}</Description>", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlText(((this.Description == null) ? string.Empty : this.Description.ToString())));
            }
            return hasWrittenXmlBody;
        }
        
        protected override bool HasAnyBimlChildNodes()
        {
            // Only Description adds child content at this level; otherwise the answer comes from
            // the base.
            return ((this.Description != null) 
                        || base.HasAnyBimlChildNodes());
        }
        #endregion // Xml Fragment Generation
        
        /// <summary>
        /// Explicit interface implementation that forwards straight to the base
        /// ForceNotifyPropertyChanged.
        /// </summary>
        void Ixvatro.Flow.FlowFramework.Model.IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
