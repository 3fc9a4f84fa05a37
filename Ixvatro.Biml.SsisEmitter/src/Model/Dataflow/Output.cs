/*
 * Represents one output of a data-flow component as a node in an XML-backed object model. It holds
 * five scalar settings and an ordered collection of OutputColumn children, reads them from markup,
 * and writes itself back out as markup. All scalar setters follow one pattern: they respect a
 * read-only flag, count assignments, mark values as explicitly set and raise change notifications.
 * Per-version default strings placed in DefaultValues by the constructors decide which attributes
 * the writer leaves out. Duplication first asks the symbol table for a source-to-copy mapping,
 * then DuplicateInto copies the scalars and recursively fills each mapped column.
 */
namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using System.Globalization;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Files;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Languages.Biml.Platform;
    using Ixvatro.Languages.Biml.Transformation;
    using Ixvatro.Biml.SsisEmitter.IR;
    public class Output : InputOutputBase
    {
        /// <summary>
        /// Each scalar setting uses three fields: the value itself, a flag, and a counter. The flag
        /// becomes true the first time a setter changes the value, and nothing in this class clears
        /// it again. The counter goes up on every accepted assignment, even when the new value
        /// equals the old one.
        /// </summary>
        private int _exclusionGroup;
        private bool _isExclusionGroupExplicitlySet;
        private int _countSetExclusionGroup;
        private string _synchronousInputId;
        private bool _isSynchronousInputIdExplicitlySet;
        private int _countSetSynchronousInputId;
        private bool _deleteOutputOnPathDetached;
        private bool _isDeleteOutputOnPathDetachedExplicitlySet;
        private int _countSetDeleteOutputOnPathDetached;
        private bool _isErrorOut;
        private bool _isIsErrorOutExplicitlySet;
        private int _countSetIsErrorOut;
        private bool _isSorted;
        private bool _isIsSortedExplicitlySet;
        private int _countSetIsSorted;
        /// <summary>
        /// Built once by InitializeAstNode with this output as ParentItem and exposed only through
        /// a getter, so callers change its contents but never replace the collection.
        /// </summary>
        private VulcanCollection<OutputColumn> _outputColumns;

        public AstDataflowOutputPathNode AstDataflowOutputPathNode
        {
            get;
            set;
        }
        /// <summary>
        /// Creates the column collection first, then adds the default strings only when
        /// context.SsisVersion is V2016 or later. For older versions this constructor adds nothing
        /// to DefaultValues; if it is still empty when markup is written, GetBimlAttributeFragment
        /// emits every attribute.
        /// </summary>
        public Output(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
            this.InitializeAstNode();
            if (context.SsisVersion >= SsisVersion.V2016)
            {
                this.PopulateDefaultValues(SsisVersion.V2016);
            }

        }

        /// <summary>
        /// Used when no Context is at hand, including by DuplicateHusk, and always populates the
        /// V2016 defaults whatever version is targeted.
        /// </summary>
        public Output(IFrameworkItem parentItem) : base(parentItem)
        {
            this.InitializeAstNode();
            this.PopulateDefaultValues(SsisVersion.V2016);

        }

        /// <summary>
        /// With a PipelinePropertyProvider parent whose RefId is "Pkg.Comp" and Name "Out1", this
        /// yields "Pkg.Comp.Outputs[Out1]". With any other parent, or none, it is just Name.
        /// </summary>
        public override string RefId
        {
            get
            {

                PipelinePropertyProvider parent = this.ParentItem as PipelinePropertyProvider;
                if (parent != null)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0}.Outputs[{1}]", parent.RefId, this.Name);
                }

                return this.Name;
            }
        }
        /// <summary>
        /// Stores defaults as strings keyed by property name. ExclusionGroup and SynchronousInputId
        /// get the literal "0", and the three bool entries come from Utility.ConvertValue(false,
        /// ssisVersion). GetBimlAttributeFragment compares current values against these strings to
        /// decide what to omit.
        /// </summary>
        private void PopulateDefaultValues(SsisVersion ssisVersion)
        {
            this.DefaultValues.Add("ExclusionGroup", "0");
            this.DefaultValues.Add("SynchronousInputId", "0");
            this.DefaultValues.Add("DeleteOutputOnPathDetached", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(false, ssisVersion));
            this.DefaultValues.Add("IsErrorOut", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(false, ssisVersion));
            this.DefaultValues.Add("IsSorted", Ixvatro.Biml.SsisEmitter.Utility.ConvertValue(false, ssisVersion));

        }

        /// <summary>
        /// The setter is ignored entirely when the node is read-only, unless the global override is
        /// on. With the change-event infrastructure disabled, it only stores the value and sets the
        /// explicit flag on a real change. Otherwise a change saves the old value, stores the new
        /// one, sets the flag, raises VulcanOnPropertyChanged with old and new, and then informs
        /// the notification target if there is one.
        /// </summary>
        [AstXNameBindingAttribute("exclusionGroup", PropertyRole.Value, SchemaType.Xml, false)]
        public int ExclusionGroup
        {
            get
            {
                return this._exclusionGroup;
            }
            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly))
                {
                    // Incremented before the equality check, so assigning 0 when the value is
                    // already 0 still counts as a set.
                    this._countSetExclusionGroup = this._countSetExclusionGroup + 1;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._exclusionGroup != value))
                        {
                            this._isExclusionGroupExplicitlySet = true;
                        }
                        this._exclusionGroup = value;
                        // Returning here skips both notifications, so listeners see nothing while
                        // the infrastructure is disabled.
                        return;
                    }

                    if ((this._exclusionGroup != value))
                    {
                        int localold = this._exclusionGroup;
                        this._exclusionGroup = value;
                        this._isExclusionGroupExplicitlySet = true;
                        this.VulcanOnPropertyChanged("ExclusionGroup", localold, this._exclusionGroup);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ExclusionGroup"));
                        }

                    }

                }

            }
        }

        /// <summary>
        /// Same setter pattern as ExclusionGroup. The comparison is string equality, so null and an
        /// empty string are different values. Its DefaultValues entry is "0", while
        /// SynchronousInputIdDefaultValue reports null.
        /// </summary>
        [AstXNameBindingAttribute("synchronousInputId", PropertyRole.Value, SchemaType.Xml, false)]
        public string SynchronousInputId
        {
            get
            {
                return this._synchronousInputId;
            }
            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly))
                {
                    this._countSetSynchronousInputId = this._countSetSynchronousInputId + 1;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._synchronousInputId != value))
                        {
                            this._isSynchronousInputIdExplicitlySet = true;
                        }
                        this._synchronousInputId = value;
                        return;
                    }

                    if ((this._synchronousInputId != value))
                    {
                        string localold = this._synchronousInputId;
                        this._synchronousInputId = value;
                        this._isSynchronousInputIdExplicitlySet = true;
                        this.VulcanOnPropertyChanged("SynchronousInputId", localold, this._synchronousInputId);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("SynchronousInputId"));
                        }

                    }

                }

            }
        }

        /// <summary>
        /// Same setter pattern; only a change from false to true or back sets the explicit flag and
        /// raises notifications.
        /// </summary>
        [AstXNameBindingAttribute("deleteOutputOnPathDetached", PropertyRole.Value, SchemaType.Xml, false)]
        public bool DeleteOutputOnPathDetached
        {
            get
            {
                return this._deleteOutputOnPathDetached;
            }
            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly))
                {
                    this._countSetDeleteOutputOnPathDetached = this._countSetDeleteOutputOnPathDetached + 1;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._deleteOutputOnPathDetached != value))
                        {
                            this._isDeleteOutputOnPathDetachedExplicitlySet = true;
                        }
                        this._deleteOutputOnPathDetached = value;
                        return;
                    }

                    if ((this._deleteOutputOnPathDetached != value))
                    {
                        bool localold = this._deleteOutputOnPathDetached;
                        this._deleteOutputOnPathDetached = value;
                        this._isDeleteOutputOnPathDetachedExplicitlySet = true;
                        this.VulcanOnPropertyChanged("DeleteOutputOnPathDetached", localold, this._deleteOutputOnPathDetached);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DeleteOutputOnPathDetached"));
                        }

                    }

                }

            }
        }

        /// <summary>
        /// Same setter pattern as the other scalars, keyed as "IsErrorOut" for notifications and
        /// defaults.
        /// </summary>
        [AstXNameBindingAttribute("isErrorOut", PropertyRole.Value, SchemaType.Xml, false)]
        public bool IsErrorOut
        {
            get
            {
                return this._isErrorOut;
            }
            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly))
                {
                    this._countSetIsErrorOut = this._countSetIsErrorOut + 1;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._isErrorOut != value))
                        {
                            this._isIsErrorOutExplicitlySet = true;
                        }
                        this._isErrorOut = value;
                        return;
                    }

                    if ((this._isErrorOut != value))
                    {
                        bool localold = this._isErrorOut;
                        this._isErrorOut = value;
                        this._isIsErrorOutExplicitlySet = true;
                        this.VulcanOnPropertyChanged("IsErrorOut", localold, this._isErrorOut);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsErrorOut"));
                        }

                    }

                }

            }
        }

        /// <summary>
        /// Same setter pattern as the other scalars, keyed as "IsSorted" for notifications and
        /// defaults.
        /// </summary>
        [AstXNameBindingAttribute("isSorted", PropertyRole.Value, SchemaType.Xml, false)]
        public bool IsSorted
        {
            get
            {
                return this._isSorted;
            }
            set
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly))
                {
                    this._countSetIsSorted = this._countSetIsSorted + 1;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if ((this._isSorted != value))
                        {
                            this._isIsSortedExplicitlySet = true;
                        }
                        this._isSorted = value;
                        return;
                    }

                    if ((this._isSorted != value))
                    {
                        bool localold = this._isSorted;
                        this._isSorted = value;
                        this._isIsSortedExplicitlySet = true;
                        this.VulcanOnPropertyChanged("IsSorted", localold, this._isSorted);
                        if ((this.PropertyChangeNotificationTarget != null))
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsSorted"));
                        }

                    }

                }

            }
        }

        /// <summary>
        /// The multi-valued child list. Its lowercase name must match exactly in GetPropertyValue,
        /// NotifyCollectionPropertyChanged, the parse path lookup and the XmlMapping.PropertyName
        /// given to each column.
        /// </summary>
        [AstXNameBindingAttribute("outputColumn", PropertyRole.Value, SchemaType.Value, true)]
        public VulcanCollection<OutputColumn> outputColumns
        {
            get
            {
                return this._outputColumns;
            }
        }

        /// <summary>
        /// Looks up a property by exact, case-sensitive name. For example "isSorted" does not match
        /// here and falls through to the base class like any other unknown name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if ((propertyName == "ExclusionGroup"))
            {
                return this.ExclusionGroup;
            }

            if ((propertyName == "SynchronousInputId"))
            {
                return this.SynchronousInputId;
            }

            if ((propertyName == "DeleteOutputOnPathDetached"))
            {
                return this.DeleteOutputOnPathDetached;
            }

            if ((propertyName == "IsErrorOut"))
            {
                return this.IsErrorOut;
            }

            if ((propertyName == "IsSorted"))
            {
                return this.IsSorted;
            }

            if ((propertyName == "outputColumns"))
            {
                return this.outputColumns;
            }

            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Runs the local handler for outputColumns before the base class sees the event, so
        /// columns are defined or undefined first. Changes to any other property name go only to
        /// the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {

            if ((propertyName == "outputColumns"))
            {
                this._outputColumns_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Keeps the symbol table in step with the collection: removed or replaced columns are
        /// undefined and added or replacing ones are defined. The event is then re-raised on this
        /// node and passed to the notification target.
        /// </summary>
        private void _outputColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Replace event runs both loops: the old items are undefined before the new ones are
            // defined.
            if (((e.Action == NotifyCollectionChangedAction.Remove)
                        || (e.Action == NotifyCollectionChangedAction.Replace)))
            {
                foreach (IReferenceableItem element in e.OldItems)
                {
                    element.Undefine();
                }
            }

            if (((e.Action == NotifyCollectionChangedAction.Add)
                        || (e.Action == NotifyCollectionChangedAction.Replace)))
            {
                foreach (IReferenceableItem element in e.NewItems)
                {
                    ((IXObjectMappingProvider)element).XmlMapping.PropertyName = "outputColumns";
                    // PropertyName is set before DefineSymbol runs. The cast throws
                    // InvalidCastException for an element that does not implement
                    // IXObjectMappingProvider.
                    element.DefineSymbol();
                }
            }

            // Reset and Move skip both loops but are still forwarded here and to the notification
            // target.
            this.VulcanOnCollectionPropertyChanged("outputColumns", e);
            if ((this.PropertyChangeNotificationTarget != null))
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "outputColumns", e);
            }

        }

        /// <summary>
        /// Always throws, as MergeFrom below does; cloning an output goes through the Duplicate and
        /// DuplicateInto methods instead.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new NotImplementedException(
                "The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException(
                "The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Both incremental emission entry points always throw; whole-node markup comes from
        /// GetBimlFragment.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException(
                "The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException(
                "The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// Called first by both constructors, so outputColumns is never null once construction
        /// finishes.
        /// </summary>
        private void InitializeAstNode()
        {
            this._outputColumns = new VulcanCollection<OutputColumn>() { ParentItem = this, PropertyName = "outputColumns" };
        }

        /// <summary>
        /// Returns the base's defined nodes followed by the columns in collection order. Each
        /// column is added itself, but its own descendants are not gathered here.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> definedNodes = new VulcanCollection<IFrameworkItem>();
            definedNodes.AddRange(base.DefinedAstNodes());
            if ((this._outputColumns != null))
            {
                foreach (OutputColumn element in this._outputColumns)
                {
                    definedNodes.Add(element);
                }

            }

            return definedNodes;
        }

        /// <summary>
        /// Returns "output" when this node is mapped under an "outputs" property. Any other mapping
        /// uses the base's element name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            if ((this.XmlMapping.PropertyName == "outputs"))
            {
                return "output";
            }

            return base.GetSchemaLocalName();
        }

        /// <summary>
        /// Binding lookups from this node see exactly one scope boundary, its own.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>()
            {
                this.ScopeBoundary
            };
        }

        /// <summary>
        /// Each Duplicate overload fills in a default: the current parent, a fresh empty mapping,
        /// or both. All of them end in the four-argument version.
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
            // Fills duplicateMapping with an entry for this node and its defined descendants,
            // keyed by source node. The next line and DuplicateInto index the mapping directly and
            // rely on those entries existing.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            if (((targetItem != null)
                        && typeof(Output).IsAssignableFrom(targetItem.GetType())))
            {
                Output target = ((Output)(targetItem));
                target.ExclusionGroup = this.ExclusionGroup;
                target.SynchronousInputId = this.SynchronousInputId;
                target.DeleteOutputOnPathDetached = this.DeleteOutputOnPathDetached;
                target.IsErrorOut = this.IsErrorOut;
                target.IsSorted = this.IsSorted;
                // Each copied column is added to the target before its contents are filled by the
                // recursive DuplicateInto. A column missing from duplicateMapping makes the
                // indexer throw KeyNotFoundException.
                foreach (OutputColumn item in this.outputColumns)
                {
                    IFrameworkItem result_item = duplicateMapping[item];
                    target.outputColumns.Add(((OutputColumn)(result_item)));
                    item.DuplicateInto(result_item, duplicateMapping);
                }

            }
            else
            {
                // Reached for a null target or a target not assignable to Output, after
                // base.DuplicateInto has already run.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

        }

        /// <summary>
        /// Builds an empty Output under the given parent with the V2016 defaults. Only the XML
        /// property and element names are copied; values and columns are filled later by
        /// DuplicateInto.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            Output result = new Output(parentItem);
            result.XmlMapping.PropertyName = this.XmlMapping.PropertyName;
            result.XmlMapping.XmlElementName = this.XmlMapping.XmlElementName;
            return result;
        }

        /// <summary>
        /// Resolves a slash-separated XML path to a property or type. "isSorted" gives the IsSorted
        /// property, and "outputColumns/outputColumn" gives typeof(OutputColumn).
        /// "outputColumns/outputColumn/x" hands "x" to OutputColumn. Everything else, including
        /// "outputColumns/other", is passed whole to InputOutputBase.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only the first slash splits the path; the remainder is split again below, one
            // segment at a time.
            int index = input.IndexOf("/", StringComparison.Ordinal);
            if ((index < 0))
            {
                if ((input == "exclusionGroup"))
                {
                    return typeof(Output).GetProperty("ExclusionGroup");
                }

                if ((input == "synchronousInputId"))
                {
                    return typeof(Output).GetProperty("SynchronousInputId");
                }

                if ((input == "deleteOutputOnPathDetached"))
                {
                    return typeof(Output).GetProperty("DeleteOutputOnPathDetached");
                }

                if ((input == "isErrorOut"))
                {
                    return typeof(Output).GetProperty("IsErrorOut");
                }

                if ((input == "isSorted"))
                {
                    return typeof(Output).GetProperty("IsSorted");
                }

                if ((input == "outputColumns"))
                {
                    // Unlike the scalar names, this segment is matched by the property name rather
                    // than by the bound element name "outputColumn".
                    return typeof(Output).GetProperty("outputColumns");
                }

            }
            else
            {
                string current = input.Substring(0, index);
                string remainder = input.Substring((index + 1));
                if ((current == "outputColumns"))
                {
                    index = remainder.IndexOf("/", StringComparison.Ordinal);
                    if ((index < 0))
                    {
                        if ((remainder == "outputColumn"))
                        {
                            return typeof(OutputColumn);
                        }

                    }
                    else
                    {
                        current = remainder.Substring(0, index);
                        remainder = remainder.Substring((index + 1));
                        if ((current == "outputColumn"))
                        {
                            return OutputColumn.GetReflectionInfoFromXmlParsePath(remainder);
                        }

                    }

                }

            }

            return InputOutputBase.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// An Output may only appear under the outputs property of Component.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>()
            {
                typeof(Component).GetProperty("outputs")
            };
        }

        /// <summary>
        /// Any object that is not an Output, including null, compares unequal.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            Output outputValue = (value as Output);
            return ((outputValue != null)
                        && this.StructureEquals(outputValue));
        }
        /// <summary>
        /// Compares the base state, then the five scalars, then the column counts, and finally the
        /// columns pairwise in order, so the same columns in a different order do not match.
        /// </summary>
        private bool StructureEquals(Output value)
        {
            if (!(base.StructureEquals(value) 
                        && (this.ExclusionGroup == value.ExclusionGroup) 
                        && (this.SynchronousInputId == value.SynchronousInputId) 
                        && (this.DeleteOutputOnPathDetached == value.DeleteOutputOnPathDetached) 
                        && (this.IsErrorOut == value.IsErrorOut) 
                        && (this.IsSorted == value.IsSorted) 
                        && (this.outputColumns.Count == value.outputColumns.Count)))
            {
                return false;
            }

            for (int i = 0; (i < this.outputColumns.Count); i = (i + 1))
            {
                // Pairs holding the same reference, or both null, are skipped. If only this side
                // is null the result is false; otherwise the column's own StructureEquals decides.
                if ((this.outputColumns[i] != value.outputColumns[i]))
                {
                    if (((this.outputColumns[i] == null) 
                                || !this.outputColumns[i].StructureEquals(value.outputColumns[i])))
                    {
                        return false;
                    }

                }

            }

            return true;
        }

        /// <summary>
        /// A static copy of the display name, usable without an instance; the instance property
        /// returns the same string.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "Output";
            }
        }
        [System.ComponentModel.Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }

        /// <summary>
        /// Gathers the base's references followed by each column's, recursing through the columns
        /// in collection order.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> returnValue = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            returnValue.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (OutputColumn item in this.outputColumns)
            {
                returnValue.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }

            return returnValue;
        }

        /// <summary>
        /// Each known attribute returns right after handling, so the base never sees it. Unknown
        /// attribute names are passed to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if ((attribute.Name == "deleteOutputOnPathDetached"))
            {
                bool valueProperty;
                // bool.TryParse accepts "true" or "false" in any letter case but not "1". On
                // failure the property keeps its current value, yet the attribute is still
                // annotated below.
                if (bool.TryParse(attribute.Value, out valueProperty))
                {
                    this.DeleteOutputOnPathDetached = valueProperty;
                }

                // The attribute is annotated with this node and the property name, linking the XML
                // attribute back to the property it fed.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DeleteOutputOnPathDetached");
                return;
            }

            if ((attribute.Name == "exclusionGroup"))
            {
                int valueProperty;
                // int.TryParse uses the current culture. A value such as "abc" or one outside the
                // int range leaves ExclusionGroup unchanged.
                if (int.TryParse(attribute.Value, out valueProperty))
                {
                    this.ExclusionGroup = valueProperty;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ExclusionGroup");
                return;
            }

            if ((attribute.Name == "isErrorOut"))
            {
                bool valueProperty;
                if (bool.TryParse(attribute.Value, out valueProperty))
                {
                    this.IsErrorOut = valueProperty;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsErrorOut");
                return;
            }

            if ((attribute.Name == "isSorted"))
            {
                bool valueProperty;
                if (bool.TryParse(attribute.Value, out valueProperty))
                {
                    this.IsSorted = valueProperty;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("IsSorted");
                return;
            }

            if ((attribute.Name == "synchronousInputId"))
            {
                // Taken as raw text with no parsing, so any string, including an empty one, is
                // stored.
                this.SynchronousInputId = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("SynchronousInputId");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Only an outputColumns element in the default XML namespace is handled here. Elements
        /// inside it with any other name are skipped without error, and other children go to the
        /// base parser.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if ((child.Name == XName.Get("outputColumns", context.LanguageSettings.DefaultXmlNamespace)))
            {
                int index = 0;
                foreach (XElement element in child.Elements())
                {
                    if ((element.Name == XName.Get("outputColumn", context.LanguageSettings.DefaultXmlNamespace)))
                    {
                        OutputColumn item = new OutputColumn(this);
                        item.BimlFile = context.BimlFile;
                        // The index counts only matched outputColumn elements. With outputColumn,
                        // x, outputColumn as children, the columns get indexes 0 and 1.
                        item.XmlMapping.Index = index++;
                        item.XmlMapping.PropertyName = "outputColumns";
                        item.XmlMapping.FlowFile = context.BimlFile;
                        item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, item);
                        item.ParseInto(subContext);
                        // Each column is fully parsed in its own sub-context before it is added,
                        // so it enters the collection already filled in.
                        this.outputColumns.Add(item);
                    }

                }

            }
            else
            {
                base.ParseChild(child, context);
            }

        }

        /// <summary>
        /// These static defaults serve GetDefaultValue and are separate from the per-instance
        /// DefaultValues strings used when writing markup.
        /// </summary>
        public static int ExclusionGroupDefaultValue
        {
            get
            {
                return 0;
            }
        }

        public static string SynchronousInputIdDefaultValue
        {
            get
            {
                return null;
            }
        }

        public static bool DeleteOutputOnPathDetachedDefaultValue
        {
            get
            {
                return false;
            }
        }

        public static bool IsErrorOutDefaultValue
        {
            get
            {
                return false;
            }
        }

        public static bool IsSortedDefaultValue
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Matches names case-sensitively. outputColumns has no entry, so that name goes to
        /// InputOutputBase along with any other unknown name.
        /// </summary>
        public static new object GetDefaultValue(string propertyName)
        {
            if ((propertyName == "ExclusionGroup"))
            {
                return Output.ExclusionGroupDefaultValue;
            }

            if ((propertyName == "SynchronousInputId"))
            {
                return Output.SynchronousInputIdDefaultValue;
            }

            if ((propertyName == "DeleteOutputOnPathDetached"))
            {
                return Output.DeleteOutputOnPathDetachedDefaultValue;
            }

            if ((propertyName == "IsErrorOut"))
            {
                return Output.IsErrorOutDefaultValue;
            }

            if ((propertyName == "IsSorted"))
            {
                return Output.IsSortedDefaultValue;
            }

            return InputOutputBase.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Casts the boxed default to T, so T must match the property's actual type. For example
        /// GetDefaultValue&lt;int&gt;("IsSorted") throws InvalidCastException.
        /// </summary>
        public static new T GetDefaultValue<T>(string propertyName)
        {
            return ((T)(Output.GetDefaultValue(propertyName)));
        }

        /// <summary>
        /// Writes the opening tag and its attributes, then either closes it inline or writes the
        /// children one indent deeper followed by a matching closing tag.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string localName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", new object[] {
                    localName});
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                // Only the outermost fragment should request the namespace; the columns are
                // written with includeDefaultNamespace false.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
                this.GetBimlChildFragment(builder, (indentCount + 1));
                builder.AppendLine(indentCount, "</{0}>", new object[] {
                        localName});
            }

        }

        /// <summary>
        /// Every attribute is written when DefaultValues is null or empty, or has no entry for that
        /// property. Otherwise a rule specific to each property decides whether it differs enough
        /// from the stored default to be written.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            string propValue;
            // With the "0" default, ExclusionGroup 0 is omitted and 2 is written. The comparison
            // uses the current culture, while the written text uses the invariant culture.
            if (((this.DefaultValues == null) 
                        || (((this.DefaultValues.Count == 0) 
                        || !this.DefaultValues.TryGetValue("ExclusionGroup", out propValue)) 
                        || ((propValue != this.ExclusionGroup.ToString()) 
                        && (this.ExclusionGroup != 0)))))
            {
                builder.Append(" exclusionGroup=\"{0}\"", new object[] {
                        UnencodedXml.EscapeXmlAttribute(this.ExclusionGroup.ToString(CultureInfo.InvariantCulture))});
            }

            // With the "0" default, null and "0" are omitted and "5" is written. With no entry at
            // all, a null value is written as an empty attribute.
            if (((this.DefaultValues == null) 
                        || (((this.DefaultValues.Count == 0) 
                        || !this.DefaultValues.TryGetValue("SynchronousInputId", out propValue)) 
                        || ((this.SynchronousInputId != null) 
                        && (propValue != this.SynchronousInputId.ToString())))))
            {
                builder.Append(" synchronousInputId=\"{0}\"", new object[] {
                        UnencodedXml.EscapeXmlAttribute((this.SynchronousInputId == null ? string.Empty : this.SynchronousInputId.ToString()))});
            }

            // When a default entry exists, a false value is never written. A true value is written
            // only if the stored string differs from "True". Output text is lowercased to "true"
            // or "false".
            if (((this.DefaultValues == null) 
                        || (((this.DefaultValues.Count == 0) 
                        || !this.DefaultValues.TryGetValue("DeleteOutputOnPathDetached", out propValue)) 
                        || ((propValue != this.DeleteOutputOnPathDetached.ToString()) 
                        && this.DeleteOutputOnPathDetached))))
            {
                builder.Append(" deleteOutputOnPathDetached=\"{0}\"", new object[] {
                        this.DeleteOutputOnPathDetached.ToString().ToLowerInvariant()});
            }

            if (((this.DefaultValues == null) 
                        || (((this.DefaultValues.Count == 0) 
                        || !this.DefaultValues.TryGetValue("IsErrorOut", out propValue)) 
                        || ((propValue != this.IsErrorOut.ToString()) 
                        && this.IsErrorOut))))
            {
                builder.Append(" isErrorOut=\"{0}\"", new object[] {
                        this.IsErrorOut.ToString().ToLowerInvariant()});
            }

            if (((this.DefaultValues == null) 
                        || (((this.DefaultValues.Count == 0) 
                        || !this.DefaultValues.TryGetValue("IsSorted", out propValue)) 
                        || ((propValue != this.IsSorted.ToString()) 
                        && this.IsSorted))))
            {
                builder.Append(" isSorted=\"{0}\"", new object[] {
                        this.IsSorted.ToString().ToLowerInvariant()});
            }

        }

        /// <summary>
        /// Adds an outputColumns wrapper only when at least one column exists, and reports whether
        /// the base or this level wrote any child.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChild = base.GetBimlChildFragment(builder, indentCount);
            if ((this.outputColumns.Count > 0))
            {
                hasChild = true;
                builder.AppendLine(indentCount, "<outputColumns>");
                foreach (OutputColumn obj in this.outputColumns)
                {
                    obj.GetBimlFragment(builder, (indentCount + 1), false);
                }

                builder.AppendLine(indentCount, "</outputColumns>");
            }

            return hasChild;
        }

        /// <summary>
        /// Must agree with GetBimlChildFragment, since GetBimlFragment uses it to choose between a
        /// self-closing tag and a full element.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return ((this.outputColumns.Count > 0) 
                        || base.HasAnyBimlChildNodes());
        }
    }
}
