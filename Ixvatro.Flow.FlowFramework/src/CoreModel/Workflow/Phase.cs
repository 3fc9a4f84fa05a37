/*
 * Models one named phase of a workflow as a tree node that is read from XML markup, written back
 * to it and exported as JSON. Parsing enters through ParseAttribute and ParseChild. ParseAttribute
 * fills WorkflowUniqueName and resolves InputIRType to a loaded type. ParseChild builds one
 * PhaseParameter for each matching element under a Parameters wrapper. Writing reverses this by
 * emitting the attributes and then a nested Parameters block. Both property setters share one
 * pattern of read-only gating, set counting and change notification, and duplication copies these
 * properties into a target found through a shared source-to-copy mapping. Copying, merging and
 * incremental XML emission are not supported and throw.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow {
    /// <summary>
    /// Represents a step in the build process
    /// </summary>
    public class Phase : NamedCoreFrameworkItem
    {
        /// <summary>
        /// Backing fields for WorkflowUniqueName: the value, whether an assignment has changed it,
        /// and how many assignments the setter has accepted.
        /// </summary>
        private string _workflowUniqueName;
        private bool _isWorkflowUniqueNameExplicitlySet;
        private int _countSetWorkflowUniqueName;
        /// <summary>
        /// Same trio for InputIRType, which holds the resolved Type rather than its name.
        /// </summary>
        private System.Type _inputIRType;
        private bool _isInputIRTypeExplicitlySet;
        private int _countSetInputIRType;
        /// <summary>
        /// Assigned only in InitializeAstNode, so the Parameters getter returns the same collection
        /// for the item's whole lifetime.
        /// </summary>
        private VulcanCollection<PhaseParameter> _parameters;
        
        public Phase(IFrameworkItem parentItem) : base(parentItem)
        {
            // Runs in the constructor before any parsing, so Parameters is non-null when
            // ParseChild adds children.
            InitializeAstNode();
        }
        /// <summary>
        /// The values handed to the phase's constructor, by parameter name.
        /// </summary>
        [AstXNameBinding("PhaseParameter", PropertyRole.Definition, SchemaType.Child, true)]
        public VulcanCollection<PhaseParameter> Parameters
        {
            get { return _parameters; }
        }
        [AstXNameBinding("WorkflowUniqueName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string WorkflowUniqueName
        {
            get
            {
                return _workflowUniqueName;
            }
            set
            {
                // When the node is read-only and the global override flag is off, the assignment
                // is dropped without being counted and without any notification.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // Counts every accepted assignment, including one that leaves the value
                    // unchanged.
                    _countSetWorkflowUniqueName++;
                    // With change events disabled, the value is always stored and the explicit
                    // flag is set only if it differed; no event is raised.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_workflowUniqueName != value)
                        {
                            _isWorkflowUniqueNameExplicitlySet = true;
                        }
                        _workflowUniqueName = value;
                    }
                    else if (_workflowUniqueName != value)
                    {
                        // Only a real change reaches here. The old value is captured first so the
                        // event can report both old and new values, and then the notification
                        // target, if one is set, gets its own singleton notice.
                        var oldValue = _workflowUniqueName;
                        _workflowUniqueName = value;
                        _isWorkflowUniqueNameExplicitlySet = true;
                        VulcanOnPropertyChanged("WorkflowUniqueName", oldValue, _workflowUniqueName);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("WorkflowUniqueName"));
                        }
                    }
                }
            }
        }
        [AstXNameBinding("InputIRType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public System.Type InputIRType
        {
            get
            {
                return _inputIRType;
            }
            set
            {
                // Same gating and notification steps as WorkflowUniqueName; assigning the same
                // Type again counts the set but raises nothing.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetInputIRType++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_inputIRType != value)
                        {
                            _isInputIRTypeExplicitlySet = true;
                        }
                        _inputIRType = value;
                    }
                    else if (_inputIRType != value)
                    {
                        var oldValue = _inputIRType;
                        _inputIRType = value;
                        _isInputIRTypeExplicitlySet = true;
                        VulcanOnPropertyChanged("InputIRType", oldValue, _inputIRType);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("InputIRType"));
                        }
                    }
                }
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only the two properties declared here are answered directly; every other name,
            // including Parameters, falls through to the base lookup.
            if (propertyName == "WorkflowUniqueName")
            {
                return WorkflowUniqueName;
            }
            else if (propertyName == "InputIRType")
            {
                return InputIRType;
            }
            return base.GetPropertyValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // This method and the three below throw unconditionally, so cloning a phase goes
            // through Duplicate instead.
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
            // Starts empty; ParseChild or callers fill it.
            _parameters = new VulcanCollection<PhaseParameter>();
        }
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Base-defined nodes come first, then each parameter in collection order, giving one
            // flat list of this node's definitions.
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());
            if (_parameters != null)
            {
                foreach (IFrameworkItem node in _parameters)
                {
                    nodes.Add(node);
                }
            }
            return nodes;
        }
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only a Parameters element in the language's default namespace is handled here;
            // anything else, including that local name in another namespace, goes to the base
            // parser.
            if (child.Name == XName.Get("Parameters", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The index counts only PhaseParameter elements, so other children are skipped
                // without leaving gaps: for PhaseParameter, Other, PhaseParameter the two
                // parameters get indices 0 and 1.
                int index = 0;
                foreach (XElement item in child.Elements())
                {
                    if (item.Name == XName.Get("PhaseParameter", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        PhaseParameter nextObject = new PhaseParameter(this) { BimlFile = context.BimlFile };
                        nextObject.XmlMapping.Index = index++;
                        // Setting the mapping property name to Parameters is what makes
                        // PhaseParameter.GetSchemaLocalName write the item back under the element
                        // name PhaseParameter.
                        nextObject.XmlMapping.PropertyName = "Parameters";
                        nextObject.XmlMapping.FlowFile = context.BimlFile;
                        nextObject.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        // Each parameter is parsed completely from its own sub-context before it
                        // is added, so a parse that throws leaves the collection unchanged.
                        nextObject.ParseInto(context.CreateSubContext(item, nextObject));
                        Parameters.Add(nextObject);
                    }
                }
            }
            else
            {
                base.ParseChild(child, context);
            }
        }
        protected override bool HasAnyBimlChildNodes()
        {
            // A phase needs open and close tags whenever it holds parameters or the base reports
            // children; otherwise it is written self-closed.
            return Parameters.Count > 0 || base.HasAnyBimlChildNodes();
        }
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written first, so the Parameters block always follows them; the
            // result is true if either part wrote anything.
            bool wroteChildren = base.GetBimlChildFragment(builder, indentCount);
            if (Parameters.Count > 0)
            {
                wroteChildren = true;
                // All parameters share one wrapper element, and each is indented one level inside
                // it and written without a namespace declaration.
                builder.AppendLine(indentCount, "<Parameters>");
                foreach (PhaseParameter childNode in Parameters)
                {
                    childNode.GetBimlFragment(builder, indentCount + 1, false);
                }
                builder.AppendLine(indentCount, "</Parameters>");
            }
            return wroteChildren;
        }
        public override string GetSchemaLocalName()
        {
            // A phase held in a Phases collection is written as Phase; any other placement uses
            // the base naming.
            if (XmlMapping.PropertyName == "Phases")
            {
                return "Phase";
            }
            return base.GetSchemaLocalName();
        }
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Name binding uses exactly one boundary, this item's own ScopeBoundary.
            return new List<IScopeBoundary> {
                ScopeBoundary};
        }
        public override IFrameworkItem Duplicate()
        {
            // Each overload fills in what is missing, the current parent or a fresh mapping, and
            // all of them end in the four-argument form.
            return Duplicate(ParentItem);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The indexer after the symbol table call throws KeyNotFoundException if no entry for
            // this item was added; whatever the mapping holds for this item is both filled in and
            // returned.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target must be a Phase or a subclass; null or any other type is rejected with
            // ArgumentException.
            if (targetItem == null || !(typeof(Phase).IsAssignableFrom(targetItem.GetType())))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            Phase frameworkItem = ((Phase)(targetItem));
            // Both values go through the target's setters, so a read-only target ignores them and
            // an editable one raises change events for each difference.
            frameworkItem.WorkflowUniqueName = WorkflowUniqueName;
            frameworkItem.InputIRType = InputIRType;
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty phase under the given parent that keeps only the XML mapping's
            // property and element names, so it resolves to the same element name as the source.
            return new Phase(parentItem) {
                        XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName} };
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is shared by reference with the base call and set after each
            // field written, so every later field is prefixed with a comma.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // A null value is omitted unless includeNullValues is set, and then it is written as a
            // bare null. For example, the name A with the flag already set yields
            // ,"WorkflowUniqueName": "A", or workflowUniqueName when camelCaseNames is set.
            if (!(WorkflowUniqueName == null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "workflowUniqueName" : "WorkflowUniqueName", WorkflowUniqueName == null ? "null" : "\"" + WorkflowUniqueName.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
            if (!(InputIRType == null) || includeNullValues)
            {
                // The type is written as its ToString text, such as System.String, which is the
                // same full-name form that ParseAttribute looks up.
                builder.AppendFormat("{0}\"{1}\": {2}", (includeLeadingComma ? "," : string.Empty), (camelCaseNames ? "inputIRType" : "InputIRType"), InputIRType == null ? "null" : "\"" + InputIRType.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // A path with no slash names an attribute of this element directly; paths with a
            // slash, and unknown names, go to the base resolver. A null input throws at IndexOf.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                if (input == "WorkflowUniqueName")
                {
                    return typeof(Phase).GetProperty("WorkflowUniqueName");
                }
                else if (input == "InputIRType")
                {
                    return typeof(Phase).GetProperty("InputIRType");
                }
            }
            return NamedCoreFrameworkItem.GetReflectionInfoFromXmlParsePath(input);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // The only parent property listed for a phase is PhaseWorkflow.Phases.
            return new List<PropertyInfo> {
                typeof(PhaseWorkflow).GetProperty("Phases")};
        }
        public override bool StructureEquals(object value)
        {
            // Null or any non-Phase value compares unequal; otherwise base structure is compared
            // first, then each property declared here.
            Phase frameworkItem = value as Phase;
            return frameworkItem != null && StructureEquals(frameworkItem);
        }
        private bool StructureEquals(Phase value)
        {
            if (!(base.StructureEquals(value)))
            {
                return false;
            }
            if (!(WorkflowUniqueName == value.WorkflowUniqueName))
            {
                return false;
            }
            if (!(InputIRType == value.InputIRType))
            {
                return false;
            }
            return true;
        }
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "Phase";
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
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The attribute text is resolved by asking each loaded assembly, in the order
            // GetAssemblies returns them, for a type of that name and taking the first hit. If
            // none matches, First throws, the exception is caught, and InputIRType keeps its
            // previous value; the annotations are added either way.
            if (attribute.Name == "InputIRType")
            {
                try
                {
                    System.Type val = AppDomain.CurrentDomain.GetAssemblies().Select((x) => x.GetType(attribute.Value)).Where((x) => x != null).First();
                    this.InputIRType = val;
                }
                catch (System.Exception)
                {
                }
                // The attribute is annotated with this item and with the name of the property it
                // set, tying the XML attribute to this node.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("InputIRType");
            }
            else if (attribute.Name == "WorkflowUniqueName")
            {
                // The text is stored as written, so an empty attribute gives an empty string
                // rather than null.
                WorkflowUniqueName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("WorkflowUniqueName");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }
        public static string WorkflowUniqueNameDefaultValue
        {
            get
            {
                return null;
            }
        }
        public static object GetDefaultValue(string propertyName)
        {
            // Names other than WorkflowUniqueName are answered by the base class.
            if (propertyName == "WorkflowUniqueName")
            {
                return WorkflowUniqueNameDefaultValue;
            }
            return NamedCoreFrameworkItem.GetDefaultValue(propertyName);
        }
        public static T GetDefaultValue<T>(string propertyName)
        {
            // The boxed default is cast to T, so a null default combined with a value type T
            // throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Writes the opening tag, then the attributes, then the optional default namespace,
            // and ends either self-closed or with nested children and a closing tag at the
            // original indent.
            var elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", new object[] {elementName});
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
                builder.AppendLine(indentCount, "</{0}>", new object[] {elementName});
            }
        }
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // A null property produces no attribute at all, so reading the output back leaves it
            // null; values are escaped for use inside double quotes.
            if (WorkflowUniqueName != null)
            {
                builder.Append(" WorkflowUniqueName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(WorkflowUniqueName == null? string.Empty : WorkflowUniqueName.ToString()));
            }
            if (InputIRType != null)
            {
                builder.Append(" InputIRType=\"{0}\"", UnencodedXml.EscapeXmlAttribute(InputIRType.ToString()));
            }
        }
    }
}
