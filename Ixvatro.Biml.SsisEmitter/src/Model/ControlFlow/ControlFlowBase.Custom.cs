/*
 * Defines the abstract base for control flow nodes, adding one optional ObjectData property that
 * holds raw XML content. Parsing reads a DTS ObjectData child element into that property, storing
 * only its inner nodes and annotating the element. Biml emission writes it back wrapped in
 * DTS:ObjectData tags. The ObjectData setter drops writes on read-only nodes and raises change
 * notifications only when the value differs or on the first notifying set. Every Duplicate
 * overload and DuplicateHusk throw NotSupportedException, leaving them to concrete subclasses,
 * while DuplicateInto copies ObjectData for them; copying, merging and incremental XML emission
 * throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;

using Ixvatro.Utility.Collections;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    public abstract class ControlFlowBase : PropertyProvider, IControlFlowBase, IFrameworkItem
    {
        #region Constructor
        protected ControlFlowBase(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Runs after the base constructor; InitializeAstNode is empty, so ObjectData starts
            // null and not yet set.
            InitializeAstNode();
        }
        #endregion
        #region Member Variables

        Ixvatro.Utility.Xml.UnencodedXml _objectData;
        /// <summary>
        /// False until the first set that raises notifications, which forces that set to notify
        /// even when the value equals the current one, such as null assigned to a fresh node.
        /// </summary>
        bool __isNotFirstSet__objectData;
        /// <summary>
        /// Counts every accepted set, including ones that leave the value unchanged or run with
        /// change events disabled; writes dropped for read-only nodes are not counted.
        /// </summary>
        int _countSetObjectData;
        #endregion

        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ObjectData", PropertyRole.None, SchemaType.XmlBlob, isRequired: false)]
        public Ixvatro.Utility.Xml.UnencodedXml ObjectData
        {
            get
            {
                return _objectData;
            }
            set
            {
                // Writes to a read-only node are dropped silently unless the global override flag
                // is on; no exception is raised.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetObjectData++;
                    // With change infrastructure disabled the value is stored directly, with no
                    // events and without marking the first set as done, so the next normal set
                    // still notifies.
                    if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _objectData = value;
                        return;
                    }
                    // Values are compared with the != operator; a notifying set stores the new
                    // value before raising events, so handlers receive both the old and the
                    // current value.
                    if (_objectData != value || !__isNotFirstSet__objectData)
                    {
                        __isNotFirstSet__objectData = true;
                        var oldValue = _objectData;
                        _objectData = value;
                        VulcanOnPropertyChanged("ObjectData", oldValue, _objectData);
                        // The forwarded notification carries only the property name, not the old
                        // or new value.
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ObjectData"));
                    }
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only ObjectData is answered here; every other name goes to PropertyProvider.
            switch (propertyName)
            {
                case "ObjectData":
                    return ObjectData;
            }

            return base.GetPropertyValue(propertyName);
        }

        #region Forbidden API
        /// <summary>
        /// Copy, merge and both incremental XML emission entry points always throw
        /// NotImplementedException.
        /// </summary>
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
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        #endregion

        private void InitializeAstNode()
        {
        }

        #region Framework Plumbing

        /// <summary>
        /// Validation for ControlFlowBase.  Overridenable by subclasses.
        /// </summary>
        /// <param name="validationReporter">An object that users invoke to report information back to the user.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);

            // ObjectData is optional, so no required-property check is made for it.

        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        public override IFrameworkItem Duplicate()
        {
            // Every Duplicate overload and DuplicateHusk throw here, so each concrete subclass
            // must override them; DuplicateInto is the only copy step this class supplies.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Create a duplicate instance of this instance and everything below it in the structural hierarchy.
        /// </summary>
        /// <returns>A deep copy of this instance.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Create a duplicate instance of this instance and everything below it in the structural hierarchy.
        /// </summary>
        /// <returns>A deep copy of this instance.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Copy this instance and everything below it in the structural hierarchy into an existing instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied first; the check that follows rejects a null or
            // non-ControlFlowBase target with ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !typeof(ControlFlowBase).IsAssignableFrom(targetItem.GetType())) throw new ArgumentException("Provided target node is not of the correct type.");
            var duplicateTarget = (ControlFlowBase)targetItem;
            // Assigns the same UnencodedXml reference through the target's setter, so the target's
            // read-only check and change notifications apply.
            duplicateTarget.ObjectData = this.ObjectData;
        }

        /// <summary>
        /// Create a partial or husked copy of this instance.  This facilitates incremental parsing and serialization.
        /// </summary>
        /// <param name="parentItem">The intended parent of this instance.</param>
        /// <returns>A husked copy of this instance.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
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
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                switch (input)
                {
                    case "{www.microsoft.com/SqlServer/Dts}ObjectData": return typeof(ControlFlowBase).GetProperty("ObjectData");
                }
            }

            return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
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
            var target = value as ControlFlowBase;
            return target != null && StructureEquals(target);
        }

        private bool StructureEquals(ControlFlowBase value)
        {
            if (!base.StructureEquals(value)) { return false; }
            // Reached only after base equality passes; ObjectData is then compared with the !=
            // operator.
            if (ObjectData != value.ObjectData) return false;
            return true;
        }

        /// <summary>
        /// Hides PropertyProvider's static name; the instance FriendlyTypeName returns this value.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get
            {
                return "ControlFlowBase";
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

        #endregion

        protected override void ParseChild(System.Xml.Linq.XElement child, Ixvatro.Flow.FlowFramework.Engine.ParserContext context)
        {
            // Matches on the fully qualified name with the namespace in braces, so an ObjectData
            // element in another namespace goes to the base parser.
            switch (child.Name.ToString())
            {
                case "{www.microsoft.com/SqlServer/Dts}ObjectData":
                    // Only the element's content is stored; emission supplies the enclosing
                    // start and end tags.
                    this.ObjectData = new Ixvatro.Utility.Xml.UnencodedXml(string.Concat(child.Nodes()));
                    // The element is annotated with this node and with the property name string,
                    // linking the XElement back to the node and property it filled.
                    child.AddAnnotation(this);
                    child.AddAnnotation("ObjectData");
                    break;
                default:
                    base.ParseChild(child, context);
                    break;
            }
        }

        public static new object GetDefaultValue(string propertyName)
        {
            // No defaults of its own; every name goes to PropertyProvider.
            return PropertyProvider.GetDefaultValue(propertyName);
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
            // Writes the open tag, attributes and optional namespace; with no child nodes the
            // element self-closes, otherwise children go at indentCount + 1 and the closing tag at
            // indentCount.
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

        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written before ObjectData. Once this runs, the DTS:ObjectData
            // element is always written, and it is empty when ObjectData is null, which happens
            // when only base children made HasAnyBimlChildNodes true. Content is written as
            // ToString returns it, with no escaping here, matching the inner nodes ParseChild
            // stored.
            base.GetBimlChildFragment(builder, indentCount);
            builder.AppendLine(indentCount, "<DTS:ObjectData>{0}</DTS:ObjectData>", ObjectData == null ? string.Empty : ObjectData.ToString());
            // Reports true whatever was written.
            return true;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-null ObjectData alone is enough to open the element and write children.
            return ObjectData != null || base.HasAnyBimlChildNodes();
        }

        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // The explicit interface member forwards to the inherited ForceNotifyPropertyChanged.
            base.ForceNotifyPropertyChanged(propertyName);
        }
        #endregion
    }
}
