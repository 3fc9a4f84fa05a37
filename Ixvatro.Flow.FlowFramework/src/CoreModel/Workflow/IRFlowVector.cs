/*
 * Models one directed edge between two phases of a phase workflow and keeps its two phase
 * references consistent through parsing, binding, editing, duplication and serialization. While
 * parsing, the SourcePhaseName and TargetPhaseName attributes are only queued as unbound
 * references. BindReference later resolves each name against the enclosing PhaseWorkflow's phases
 * or the symbol table, and assigns the property. Every assignment goes through the property
 * setters, which register and unregister this edge with the phase it points to. Duplication, JSON
 * output, Biml attribute output, structural comparison and successor-reference listing all read
 * the two properties and treat a null phase as absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow {
    /// <summary>
    /// An edge of the phase workflow: the IR that SourcePhase puts out flows into TargetPhase,
    /// which makes SourcePhase a predecessor of TargetPhase. Both phases are named by reference
    /// and bound after parsing.
    /// </summary>
    public class IRFlowVector : NamedCoreFrameworkItem
    {
        /// <summary>
        /// Backing field for SourcePhase. Write it only through the setter, which keeps the phase's
        /// Reference/Unreference bookkeeping in step with the value stored here.
        /// </summary>
        private Phase _sourcePhase;
        /// <summary>
        /// Backing field for TargetPhase, with the same rule as _sourcePhase: assign it only
        /// through the setter.
        /// </summary>
        private Phase _targetPhase;
        
        /// <summary>
        /// The base constructor records parentItem as this edge's parent. DuplicateHusk uses this
        /// constructor to place an empty copy under a new parent.
        /// </summary>
        public IRFlowVector(IFrameworkItem parentItem) : base(parentItem)
        {
            InitializeAstNode();
        }
        /// <summary>
        /// The markup names the phase in the SourcePhaseName attribute. The property holds the
        /// resolved Phase object, and the name appears only in Biml.
        /// </summary>
        [AstXNameBinding("SourcePhaseName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public Phase SourcePhase
        {
            get
            {
                return _sourcePhase;
            }
            set
            {
                // On a read-only node the write is silently dropped unless the global override
                // flag is set. A caller that needs to know whether the write took effect must read
                // the property back.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // With change infrastructure disabled, only the Reference/Unreference
                    // bookkeeping runs, with no events.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // changed guards both bookkeeping calls, so assigning the phase already
                        // held neither unregisters nor re-registers it.
                        bool changed = _sourcePhase != value;
                        if (changed && _sourcePhase != null) _sourcePhase.Unreference(this, "SourcePhase");
                        _sourcePhase = value;
                        if (changed && _sourcePhase != null) _sourcePhase.Reference(this, "SourcePhase");
                        return;
                    }
                    else if (_sourcePhase != value)
                    {
                        // The old phase is released before the new one is recorded. Reassigning
                        // from phase A to phase B therefore leaves A without this edge and B with
                        // it before any change event fires.
                        if (_sourcePhase != null) _sourcePhase.Unreference(this, "SourcePhase");
                        object oldValue = _sourcePhase;
                        _sourcePhase = value;
                        if (_sourcePhase != null) _sourcePhase.Reference(this, "SourcePhase");
                        // oldValue was captured before the swap, so listeners receive both the
                        // previous and the new phase.
                        VulcanOnPropertyChanged("SourcePhase", oldValue, _sourcePhase);
                        // The notification target is optional. When it is null, the change is
                        // reported only through VulcanOnPropertyChanged.
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("SourcePhase"));
                        }
                    }
                }
            }
        }
        [AstXNameBinding("TargetPhaseName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public Phase TargetPhase
        {
            get
            {
                return _targetPhase;
            }
            set
            {
                // TargetPhase follows the same read-only check, bookkeeping order and event
                // sequence as SourcePhase, using the name "TargetPhase".
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // With change infrastructure disabled, only the Reference/Unreference
                    // bookkeeping runs, with no events.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        bool changed = _targetPhase != value;
                        if (changed && _targetPhase != null) _targetPhase.Unreference(this, "TargetPhase");
                        _targetPhase = value;
                        if (changed && _targetPhase != null) _targetPhase.Reference(this, "TargetPhase");
                        return;
                    }
                    else if (_targetPhase != value)
                    {
                        if (_targetPhase != null) _targetPhase.Unreference(this, "TargetPhase");
                        object oldValue = _targetPhase;
                        _targetPhase = value;
                        if (_targetPhase != null) _targetPhase.Reference(this, "TargetPhase");
                        VulcanOnPropertyChanged("TargetPhase", oldValue, _targetPhase);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TargetPhase"));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Name lookup for generic framework code. The comparison is ordinal and case-sensitive, so
        /// "sourcePhase" is not matched here and goes to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "SourcePhase")
            {
                return SourcePhase;
            }
            else if (propertyName == "TargetPhase")
            {
                return TargetPhase;
            }
            return base.GetPropertyValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        private void InitializeAstNode()
        {
        }
        public override string GetSchemaLocalName()
        {
            // An item held in a workflow's IRFlowVectors collection is written as "IRFlowVector";
            // any other placement uses the base naming.
            if (XmlMapping.PropertyName == "IRFlowVectors")
            {
                return "IRFlowVector";
            }
            return base.GetSchemaLocalName();
        }
        /// <summary>
        /// Returns a one-element list holding this item's ScopeBoundary.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> {
                ScopeBoundary};
        }
        /// <summary>
        /// This overload and the mapping-only overload reuse the current ParentItem, so the copy is
        /// placed under the same parent as the original.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            return Duplicate(ParentItem);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }
        /// <summary>
        /// Starts from an empty mapping. Phases that this call does not duplicate stay shared
        /// between the original and the copy.
        /// </summary>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // SymbolTable fills duplicateMapping so that it holds an entry for this item.
            // DuplicateInto then copies values into that entry, and the same entry is returned.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base properties are copied before the target's type is checked.
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target, or one whose type does not derive from IRFlowVector, raises
            // ArgumentException.
            if (targetItem == null || !(typeof(IRFlowVector).IsAssignableFrom(targetItem.GetType())))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            IRFlowVector frameworkItem = ((IRFlowVector)(targetItem));
            // A phase duplicated with this subtree is replaced by its copy; otherwise the copy
            // references the same phase as the source.
            if (SourcePhase == null)
            {
                frameworkItem.SourcePhase = null;
            }
            else if (duplicateMapping.ContainsKey(SourcePhase))
            {
                // Example: if the enclosing workflow is duplicated and the mapping holds P→P', a
                // source phase P becomes P' on the copied edge.
                frameworkItem.SourcePhase = (Phase)duplicateMapping[SourcePhase];
            }
            else
            {
                frameworkItem.SourcePhase = SourcePhase;
            }
            // A phase duplicated with this subtree is replaced by its copy; otherwise the copy
            // references the same phase as the source.
            if (TargetPhase == null)
            {
                frameworkItem.TargetPhase = null;
            }
            else if (duplicateMapping.ContainsKey(TargetPhase))
            {
                frameworkItem.TargetPhase = (Phase)duplicateMapping[TargetPhase];
            }
            else
            {
                frameworkItem.TargetPhase = TargetPhase;
            }
        }
        /// <summary>
        /// Creates an empty edge under parentItem and copies only the XML placement. Both phase
        /// references stay null until DuplicateInto fills them.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new IRFlowVector(parentItem) {
                        XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName} };
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Base fields are written first. includeLeadingComma is passed by ref so each later
            // property knows whether a comma must precede it. Example: after the base writes any
            // field, the flag is true and the source phase appears as ,"SourcePhase": "guid".
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // A referenced phase is written as its Guid, as references are elsewhere in JSON.
            if (SourcePhase == null)
            {
                // A null phase is left out entirely unless includeNullValues is set. In that case
                // a JSON null is written and the comma flag is turned on for the next property.
                if (includeNullValues)
                {
                    builder.AppendFormat("{0}\"{1}\": null", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "sourcePhase" : "SourcePhase");
                    includeLeadingComma = true;
                }
            }
            else
            {
                builder.AppendFormat("{0}\"{1}\": \"{2}\"", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "sourcePhase" : "SourcePhase", SourcePhase.Guid);
                includeLeadingComma = true;
            }
            // A referenced phase is written as its Guid, as references are elsewhere in JSON.
            if (TargetPhase == null)
            {
                // Same null handling as for SourcePhase, under the key "targetPhase" or
                // "TargetPhase".
                if (includeNullValues)
                {
                    builder.AppendFormat("{0}\"{1}\": null", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "targetPhase" : "TargetPhase");
                    includeLeadingComma = true;
                }
            }
            else
            {
                builder.AppendFormat("{0}\"{1}\": \"{2}\"", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "targetPhase" : "TargetPhase", TargetPhase.Guid);
                includeLeadingComma = true;
            }
        }
        /// <summary>
        /// Only a bare name containing no '/' is matched here. Slash paths, and bare names other
        /// than the two phase properties, are handed to NamedCoreFrameworkItem.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                if (input == "SourcePhase")
                {
                    return typeof(IRFlowVector).GetProperty("SourcePhase");
                }
                else if (input == "TargetPhase")
                {
                    return typeof(IRFlowVector).GetProperty("TargetPhase");
                }
            }
            return NamedCoreFrameworkItem.GetReflectionInfoFromXmlParsePath(input);
        }
        /// <summary>
        /// An IRFlowVector can only sit in PhaseWorkflow.IRFlowVectors, the placement
        /// GetSchemaLocalName checks when choosing the "IRFlowVector" element name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo> {
                typeof(PhaseWorkflow).GetProperty("IRFlowVectors")};
        }
        /// <summary>
        /// Any value that is not an IRFlowVector, null included, compares as structurally
        /// different.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            IRFlowVector frameworkItem = value as IRFlowVector;
            return frameworkItem != null && StructureEquals(frameworkItem);
        }
        private bool StructureEquals(IRFlowVector value)
        {
            if (!(base.StructureEquals(value)))
            {
                return false;
            }
            // Referenced phases are compared by reference, not structurally.
            if (SourcePhase != value.SourcePhase)
            {
                return false;
            }
            // Referenced phases are compared by reference, not structurally.
            if (TargetPhase != value.TargetPhase)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Through FriendlyTypeName, this string is also the type name recorded in each BindingItem
        /// that ParseAttribute queues.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get
            {
                return "IRFlowVector";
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
        /// Appends one (this, property name, phase) entry for each non-null phase after the base
        /// entries. An edge with neither phase bound contributes only the base items.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> items = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            items.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            if (SourcePhase != null)
            {
                items.Add(new Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>(this, "SourcePhase", SourcePhase));
            }
            if (TargetPhase != null)
            {
                items.Add(new Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>(this, "TargetPhase", TargetPhase));
            }
            return items;
        }
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The string converts to an XName with no namespace, so only an unqualified
            // SourcePhaseName attribute is claimed here.
            if (attribute.Name == "SourcePhaseName")
            {
                // The name is queued in UnboundReferences with the attribute; BindReference
                // resolves it.
                BindingItem unboundReference = new BindingItem("SourcePhase", FriendlyTypeName, context.LanguageSettings.AddToHeadOfCollectionByDefault, context.DisableXObjectRebinding, attribute, this, context.BimlFile, 0, -1);
                context.UnboundReferences.Add(unboundReference);
            }
            else if (attribute.Name == "TargetPhaseName")
            {
                // The name is queued in UnboundReferences with the attribute; BindReference
                // resolves it.
                BindingItem unboundReference = new BindingItem("TargetPhase", FriendlyTypeName, context.LanguageSettings.AddToHeadOfCollectionByDefault, context.DisableXObjectRebinding, attribute, this, context.BimlFile, 0, -1);
                context.UnboundReferences.Add(unboundReference);
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }
        /// <summary>
        /// Returns true only when a phase was found and assigned. Any other outcome, including a
        /// name that resolves to nothing, takes the base's answer.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "SourcePhase")
            {
                // A phase of this workflow with that WorkflowUniqueName binds first, then a Phase in
                // scope by name (its type); anything else falls through to the base.
                Phase referenceValue = FirstParent<PhaseWorkflow>()?.Phases.FirstOrDefault(phase => phase.WorkflowUniqueName == value)
                    ?? symbolTable.ScopedSearch(value, this, typeof(Phase), false) as Phase;
                // If no PhaseWorkflow encloses this edge, the ?. yields null and only the scoped
                // search is tried. Example: with a workflow phase whose WorkflowUniqueName is
                // "Load", the value "Load" binds that phase even if another Phase named Load is in
                // scope.
                if (referenceValue != null)
                {
                    SourcePhase = referenceValue;
                    return true;
                }
            }
            if (propertyName == "TargetPhase")
            {
                // A phase of this workflow with that WorkflowUniqueName binds first, then a Phase in
                // scope by name (its type); anything else falls through to the base.
                Phase referenceValue = FirstParent<PhaseWorkflow>()?.Phases.FirstOrDefault(phase => phase.WorkflowUniqueName == value)
                    ?? symbolTable.ScopedSearch(value, this, typeof(Phase), false) as Phase;
                // An unresolved target name does not return here. It reaches the base call below
                // with propertyName still "TargetPhase".
                if (referenceValue != null)
                {
                    TargetPhase = referenceValue;
                    return true;
                }
            }
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }
        /// <summary>
        /// Clears the named phase through its setter, so the read-only check, unreferencing and
        /// change events apply as for any assignment. The base then receives the same call for its
        /// own properties.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "SourcePhase")
            {
                SourcePhase = null;
            }
            if (propertyName == "TargetPhase")
            {
                TargetPhase = null;
            }
            base.ForceNull(propertyName, collectionIndex);
        }
        /// <summary>
        /// IRFlowVector defines no defaults of its own. Lookups for SourcePhase or TargetPhase get
        /// whatever the base reports.
        /// </summary>
        public static new object GetDefaultValue(string propertyName)
        {
            return NamedCoreFrameworkItem.GetDefaultValue(propertyName);
        }
        /// <summary>
        /// The cast throws InvalidCastException when T does not match the default's runtime type. A
        /// null default with a value-type T throws NullReferenceException.
        /// </summary>
        public static new T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }
        /// <summary>
        /// Writes the phases under the same attribute names that ParseAttribute reads. A null phase
        /// writes no attribute at all.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            if (SourcePhase != null)
            {
                // GetLeastQualifiedName picks the phase name relative to this edge, and the result
                // is escaped before it goes inside the quoted attribute.
                builder.Append(" SourcePhaseName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(XmlEmitter.GetLeastQualifiedName(SourcePhase, this)));
            }
            if (TargetPhase != null)
            {
                builder.Append(" TargetPhaseName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(XmlEmitter.GetLeastQualifiedName(TargetPhase, this)));
            }
        }
    }
}
