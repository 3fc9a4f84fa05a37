using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using Ixvatro.Utility.Common;
using System.Linq;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Utility.IR.Annotation;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Collections.Specialized;
using Ixvatro.Utility.Collections;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using System.ComponentModel;
using Ixvatro.Languages.Biml.TypeSystem.SqlServer;
using Ixvatro.Utility.Common.Extensions;
using Ixvatro.Utility.Tuples;
#pragma warning disable 1591
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow {
    
    
    /// <summary>
    /// A placeholder node base type for SSIS executables that are not "typed" at the schema level.
    /// This is an abstract class and cannot be instantiated directly.
    /// </summary>
    public abstract class Executable : PropertyProvider, IExecutable
    {
        /// <summary>
        /// The string backing store for the DtsNamespace property.
        /// </summary>
        private string _dtsNamespace;
        
        /// <summary>
        /// Indicates if the value of DtsNamespace is explicitly set.
        /// </summary>
        private bool _isDtsNamespaceExplicitlySet;
        
        /// <summary>
        /// Count of the # of times this attribute has been set.
        /// </summary>
        private int _countSetDtsNamespace;
        
        /// <summary>
        /// The string backing store for the ExecutableType property.
        /// </summary>
        private string _executableType;
        
        /// <summary>
        /// Indicates if the value of ExecutableType is explicitly set.
        /// </summary>
        private bool _isExecutableTypeExplicitlySet;
        
        /// <summary>
        /// Count of the # of times this attribute has been set.
        /// </summary>
        private int _countSetExecutableType;
        
        /// <summary>
        /// The LoggingOptions backing store of the LoggingOptions.
        /// </summary>
        private LoggingOptions _loggingOptions;
        
        /// <summary>
        /// The _variables backing store of the Variables.
        /// </summary>
        private VulcanCollection<Variable> _variables;
        
        /// <summary>
        /// The _eventHandlers backing store of the EventHandlers.
        /// </summary>
        private VulcanCollection<IEventHandler> _eventHandlers;
        
        /// <summary>
        /// The UnencodedXml backing store for the ObjectData property.
        /// </summary>
        private UnencodedXml _objectData;
        
        /// <summary>
        /// Indicates if the value of ObjectData is explicitly set.
        /// </summary>
        private bool _isObjectDataExplicitlySet;
        
        /// <summary>
        /// Count of the # of times this attribute has been set.
        /// </summary>
        private int _countSetObjectData;
        
        /// <summary>
        /// The _expressions backing store of the Expressions.
        /// </summary>
        private VulcanCollection<PropertyExpression> _expressions;

        /// <summary>
        /// Initializes a new instance of the Executable class.
        /// </summary>
        /// <param name="parentItem">The parent item of this instance of the AstExecutable object.</param>
        protected Executable(IFrameworkItem parentItem) : 
                base(parentItem)
        {
            this.InitializeAstNode();
        }

        /// <summary>
        /// Returns an instance of an IExecutable type based on the current version and type of the executable.
        /// </summary>
        /// <param name="parentItem">The parent framework item in the tree</param>
        /// <param name="context">The context used to lookup the current SQL version</param>
        /// <returns></returns>
        public static IExecutable CreateExecutable(IFrameworkItem parentItem, object context)
        {
            // Passing no element means this overload never produces a container, only a
            // version-specific executable.
            return CreateExecutable(parentItem, context, null);
        }

        /// <summary>
        /// Returns an instance of an IExecutable type based on the current version and type of the executable.
        /// </summary>
        /// <param name="parentItem">The parent framework item in the tree</param>
        /// <param name="context">The context used to lookup the current SQL version</param>
        /// <param name="element">(Optional) Xml element for the package and executable's attributes</param>
        /// <returns></returns>
        public static IExecutable CreateExecutable(IFrameworkItem parentItem, object context, XElement element)
        {
            Context parsingContext = context as Context;
            // A null context or a context of any other type throws ArgumentException naming
            // "context". The message shows "Null" when no object was passed.
            if (parsingContext == null)
                throw new ArgumentException(String.Format("{0} is an invalid context. Expected {1}", context != null ? context.GetType().FullName : "Null", typeof(Context).FullName), "context");

            // AstExecutable will attempt to morph into a proper type if it is 1 of 3 possible container types
            if (element != null)
            {
                XAttribute attribute = element.Attribute(XName.Get("ExecutableType", "www.microsoft.com/SqlServer/Dts"));
                if (attribute != null)
                {
                    // Only these three stock container types, matched exactly and
                    // case-sensitively, are handed to the container factory. A missing attribute,
                    // any other value or a null element falls through to the version-specific
                    // executable.
                    if (attribute.Value == "STOCK:SEQUENCE" || attribute.Value == "STOCK:FORLOOP" || attribute.Value == "STOCK:FOREACHLOOP")
                    {
                        // The container factory receives the parent and context but not the
                        // element.
                        return Container.CreateContainer(parentItem, context);
                    }
                }
            }

            // Any version below Ssis2012 gets Executable2008, and Ssis2012 and later get
            // Executable2012. The cast gives both branches of the conditional a common type.
            return parsingContext.SsisVersion < SsisVersion.Ssis2012 ? (IExecutable)new Executable2008(parentItem) : new Executable2012(parentItem);
        }

        /// <summary>
        /// The 'DTSID' property of the package, or null if the property has not been set.
        /// </summary>
        public string DtsxId
        {
            get
            {
                // The first property named exactly "DTSID" wins, and the result is null when no
                // such property exists.
                DtsProperty prop = Properties.FirstOrDefault(item => item.Name == "DTSID");
                if (prop != null)
                    return prop.Value;

                return null;
            }
        }

        /// <summary>
        /// Start at the current 'this' variable and go up the tree until a container
        /// 'this.Variables' collection contains a match to 'qualifiedName'.  On match,
        /// retrieve the variable value. If not found in any container, the project
        /// parameters are searched; null is returned when nothing matches.
        /// </summary>
        /// <param name="qualifiedName">The qualified name of the variable to look for</param>
        /// <param name="context">ParseTree Context</param>
        /// <returns></returns>
        public VariableValue GetVariableValue(Context context, string qualifiedName)
        {
            // Start at the current 'this' variable and go up the tree until 'AstContainer.Variables' 
            // contains a match to 'parameter.ReferenceName' in 'AstVariable.QualifiedName'. On
            // match, retrieve the variable value.
            Executable current = this;
            // The nearest Executable that holds a matching variable wins, so inner variables
            // shadow outer ones with the same qualified name. Within one collection the first
            // match wins, and names are compared exactly.
            while (current != null)
            {
                Variable variable = current.Variables.FirstOrDefault(item => item.QualifiedName == qualifiedName);
                if (variable != null)
                {
                    return variable.VariableValue;
                }
                else
                {
                    // Moves to the enclosing Executable. A null result ends the loop.
                    current = current.FirstParent<Executable>() as Executable;
                }
            }

            // Else retrieve from 'CurrentProject.ProjectParameters'.
            AstParameterNode projectParameter = context.CurrentSsisProject.ProjectParameters.FirstOrDefault(item => item.QualifiedName == qualifiedName);
            if (projectParameter != null)
            {
                return new VariableValue(projectParameter) { Value = new UnencodedXml(projectParameter.Value) };
            }
            else
            {
                return null;
            }
        }

        protected void PopulateDefaultValues(SsisVersion ssisVersion)
        {
            // Boolean defaults go through ConvertValue, so their text depends on ssisVersion. Enum
            // defaults are written as their integer value with the invariant culture, so the text
            // does not depend on the current locale.
            DefaultValues.Add("DelayValidation", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("Description", string.Empty);
            DefaultValues.Add("Disabled", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("ExecValue", "0");
            DefaultValues.Add("ForceExecValue", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("ForceExecutionResult", ((int)ForceExecutionResult.None).ToString(CultureInfo.InvariantCulture));
            DefaultValues.Add("FailPackageOnFailure", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("FailParentOnFailure", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("MaxErrorCount", "1");
            DefaultValues.Add("ISOLevel", ((int)TransactionIsolationLevel.Serializable).ToString(CultureInfo.InvariantCulture));
            DefaultValues.Add("TransactionOption", ((int)TransactionOption.Supported).ToString(CultureInfo.InvariantCulture));
            DefaultValues.Add("DisableEventHandlers", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("ExecutionAddress", String.Empty);
            DefaultValues.Add("ExecutionLocation", "0");
        }

        #region Properties
        [AstXNameBinding(@"{http://www.w3.org/2000/xmlns/}DTS", PropertyRole.Default, SchemaType.Xsd, false)]
        public string DtsNamespace
        {
            get
            {
                return this._dtsNamespace;
            }

            set
            {
                // When the node is read-only and the override flag is off, the assignment is
                // silently ignored, with no exception and no counter change.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
                {
                    // The counter counts every accepted assignment, including ones that do not
                    // change the value.
                    this._countSetDtsNamespace++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // With change events disabled, the explicit-set flag turns on only when
                        // the value differs, but the field is assigned either way and no event is
                        // raised.
                        if (this._dtsNamespace != value)
                        {
                            this._isDtsNamespaceExplicitlySet = true;
                        }

                        this._dtsNamespace = value;
                    }
                    else
                    {
                        // Strings compare by value here, so assigning an equal string does
                        // nothing: no event fires and the explicit-set flag does not change.
                        if (this._dtsNamespace != value)
                        {
                            string oldValue = this._dtsNamespace;
                            this._dtsNamespace = value;
                            this._isDtsNamespaceExplicitlySet = true;
                            // The field is updated before notifying, so handlers read the new
                            // value.
                            this.VulcanOnPropertyChanged("DtsNamespace", oldValue, this._dtsNamespace);
                            if (null != this.PropertyChangeNotificationTarget)
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DtsNamespace"));
                            }
                        }
                    }
                }
            }
        }

        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}ExecutableType", PropertyRole.Default, SchemaType.Xsd, false)]
        public string ExecutableType
        {
            get
            {
                return this._executableType;
            }

            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
                {
                    this._countSetExecutableType++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (this._executableType != value)
                        {
                            this._isExecutableTypeExplicitlySet = true;
                        }

                        this._executableType = value;
                    }
                    else
                    {
                        if (this._executableType != value)
                        {
                            string oldValue = this._executableType;
                            this._executableType = value;
                            this._isExecutableTypeExplicitlySet = true;
                            this.VulcanOnPropertyChanged("ExecutableType", oldValue, this._executableType);
                            if (null != this.PropertyChangeNotificationTarget)
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ExecutableType"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the LoggingOptions, which it
        /// can do because it has a supported schema type.
        /// </summary>
        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}LoggingOptions", PropertyRole.Default, SchemaType.BasicType, false)]
        public LoggingOptions LoggingOptions
        {
            get
            {
                return this._loggingOptions;
            }

            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
                {
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // With change events disabled the property name is not stamped here.
                        // ParseChild sets it itself before assigning.
                        this._loggingOptions = value;
                    }
                    else
                    {
                        // LoggingOptions keeps no set counter or explicit-set flag, and an equal
                        // but distinct instance still counts as a change.
                        if (!ReferenceEquals(this._loggingOptions, value))
                        {
                            LoggingOptions oldValue = this._loggingOptions;
                            this._loggingOptions = value;
                            if (this._loggingOptions != null)
                            {
                                // Stamps the property name so the child maps back to
                                // LoggingOptions. The replaced instance keeps its old mapping.
                                this._loggingOptions.XmlMapping.PropertyName = "LoggingOptions";
                            }
                            this.VulcanOnPropertyChanged("LoggingOptions", oldValue, this._loggingOptions);
                            if (null != this.PropertyChangeNotificationTarget)
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("LoggingOptions"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the Variables, which it
        /// can do because it has a supported schema type.
        /// </summary>
        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}Variable", PropertyRole.Default, SchemaType.ComplexType, true)]
        public virtual VulcanCollection<Variable> Variables
        {
            get
            {
                return this._variables;
            }
        }

        /// <summary>
        /// Gets or sets the value of the EventHandlers, which it
        /// can do because it has a supported schema type.
        /// </summary>
        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}EventHandler", PropertyRole.Default, SchemaType.ComplexType, true)]
        public virtual VulcanCollection<IEventHandler> EventHandlers
        {
            get
            {
                return this._eventHandlers;
            }
        }

        /// <summary>
        /// Gets or sets the ObjectData property.
        /// </summary>
        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}ObjectData", PropertyRole.Default, SchemaType.BasicType, false)]
        public UnencodedXml ObjectData
        {
            get
            {
                return this._objectData;
            }

            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
                {
                    this._countSetObjectData++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // ObjectData compares by reference, so a distinct UnencodedXml with the
                        // same text still counts as a change and raises an event.
                        if (!ReferenceEquals(this._objectData, value))
                        {
                            this._isObjectDataExplicitlySet = true;
                        }

                        this._objectData = value;
                    }
                    else
                    {
                        if (!ReferenceEquals(this._objectData, value))
                        {
                            UnencodedXml oldValue = this._objectData;
                            this._objectData = value;
                            this._isObjectDataExplicitlySet = true;
                            this.VulcanOnPropertyChanged("ObjectData", oldValue, this._objectData);
                            if (null != this.PropertyChangeNotificationTarget)
                            {
                                this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ObjectData"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the Expressions, which it
        /// can do because it has a supported schema type.
        /// </summary>
        [AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}PropertyExpression", PropertyRole.Default, SchemaType.ComplexType, true)]
        public VulcanCollection<PropertyExpression> Expressions
        {
            get
            {
                return this._expressions;
            }
        }
        #endregion

        /// <summary>
        /// Gets a property value on the node.
        /// </summary>
        /// <param name="propertyName">The name of the property to get the value of.</param>
        /// <returns>The value of the property with the specified name.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "DtsNamespace")
                return this.DtsNamespace;

            if (propertyName == "ExecutableType")
                return this.ExecutableType;

            if (propertyName == "LoggingOptions")
                return this.LoggingOptions;

            if (propertyName == "Variables")
                return this.Variables;

            if (propertyName == "EventHandlers")
                return this.EventHandlers;

            if (propertyName == "ObjectData")
                return this.ObjectData;

            if (propertyName == "Expressions")
                return this.Expressions;

            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Handles changes to collections contained by the node.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="propertyName">The name of the property that raised the event.</param>
        /// <param name="e">Information about the event.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Dispatch is by exact property name. The base handler always runs afterwards, whether
            // or not a name matched.
            if (propertyName == "Variables") this._variables_CollectionChanged(sender, e);
            if (propertyName == "EventHandlers") this._eventHandlers_CollectionChanged(sender, e);
            if (propertyName == "Expressions") this._expressions_CollectionChanged(sender, e);

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        /// <summary>
        /// Property change handler for the Variables collection.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">Information about the event.</param>
        private void _variables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace stamp the owning property name on the new items. Remove, Move
            // and Reset leave items untouched. Each new item must implement IFrameworkItem, or the
            // foreach cast throws.
            if ((e.Action == NotifyCollectionChangedAction.Add) || (e.Action == NotifyCollectionChangedAction.Replace))
            {
                foreach (IFrameworkItem frameworkItem in e.NewItems)
                {
                    frameworkItem.XmlMapping.PropertyName = "Variables";
                }
            }

            this.VulcanOnCollectionPropertyChanged("Variables", e);
            if (null != this.PropertyChangeNotificationTarget)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Variables", e);
            }
        }

        /// <summary>
        /// Property change handler for the EventHandlers collection.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">Information about the event.</param>
        private void _eventHandlers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Event handlers are not stamped here, so an added handler keeps whatever property
            // name it already has. ParseChild sets "EventHandlers" before adding.
            this.VulcanOnCollectionPropertyChanged("EventHandlers", e);
            if (null != this.PropertyChangeNotificationTarget)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "EventHandlers", e);
            }
        }

        /// <summary>
        /// Property change handler for the Expressions collection.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">Information about the event.</param>
        private void _expressions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if ((e.Action == NotifyCollectionChangedAction.Add) || (e.Action == NotifyCollectionChangedAction.Replace))
            {
                foreach (IFrameworkItem frameworkItem in e.NewItems)
                {
                    frameworkItem.XmlMapping.PropertyName = "Expressions";
                }
            }

            this.VulcanOnCollectionPropertyChanged("Expressions", e);
            if (null != this.PropertyChangeNotificationTarget)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Expressions", e);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copying and merging always throw for this node type.
            throw new NotImplementedException(@"The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException(@"The parent language is not interactive and consequently does not support object merging.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException(@"The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException(@"The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        private void InitializeAstNode()
        {
            // This runs from the constructor, so the three collections exist before any parsing or
            // property access and are never null afterwards. ParentItem ties each collection to
            // this node, and PropertyName is the name their change notifications carry.
            this._variables = new VulcanCollection<Variable>
            {
                ParentItem = this,
                PropertyName = "Variables"
            };

            this._eventHandlers = new VulcanCollection<IEventHandler>
            {
                ParentItem = this,
                PropertyName = "EventHandlers"
            };

            this._expressions = new VulcanCollection<PropertyExpression>
            {
                ParentItem = this,
                PropertyName = "Expressions"
            };
        }

        /// <summary>
        /// The order is base nodes first, then logging options, variables, event handlers and
        /// expressions. ObjectData is not listed.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> astNodes = new VulcanCollection<IFrameworkItem>();

            astNodes.AddRange(base.DefinedAstNodes());
            if (this._loggingOptions != null)
            {
                astNodes.Add(this._loggingOptions);
            }

            if (this._variables != null)
            {
                foreach (Variable item in this._variables)
                {
                    astNodes.Add(item);
                }
            }

            if (this._eventHandlers != null)
            {
                foreach (IEventHandler item in this._eventHandlers)
                {
                    astNodes.Add(item);
                }
            }

            if (this._expressions != null)
            {
                foreach (PropertyExpression item in this._expressions)
                {
                    astNodes.Add(item);
                }
            }

            return astNodes;
        }

        /// <summary>
        /// Fetches the schema element's element name for the node.
        /// </summary>
        /// <returns>The element name as a string.</returns>
        public override string GetSchemaLocalName()
        {

            if (this.XmlMapping.PropertyName == "Executables") return "DTS:Executable";

            if (this.XmlMapping.PropertyName == "ForEachEnumerator") return "DTS:ForEachEnumerator";

            if (this.XmlMapping.PropertyName == "Executables") return "DTS:Executable";

            if (this.XmlMapping.PropertyName == "ForEachEnumerator") return "DTS:ForEachEnumerator";

            if (this.XmlMapping.PropertyName == "Executables") return "DTS:Executable";

            if (this.XmlMapping.PropertyName == "ForEachEnumerator") return "DTS:ForEachEnumerator";

            if (this.XmlMapping.PropertyName == "EventHandlers") return "DTS:EventHandler";

            if (this.XmlMapping.PropertyName == "EventHandlers") return "DTS:EventHandler";
            return base.GetSchemaLocalName();
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The node's own scope boundary is its only binding scope.
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        public override IFrameworkItem Duplicate()
        {
            // Every Duplicate overload throws here, so each concrete derived type must override
            // them.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The target must be a non-null Executable or subclass, or ArgumentException is
            // thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            if (targetItem == null || !typeof(Executable).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");
            Executable duplicateTarget = (Executable)targetItem;
            duplicateTarget.DtsNamespace = this.DtsNamespace;
            duplicateTarget.ExecutableType = this.ExecutableType;
            if (this.LoggingOptions == null)
            {
                duplicateTarget.LoggingOptions = null;
            }
            else if (duplicateMapping.ContainsKey(this.LoggingOptions))
            {
                // The duplicate for LoggingOptions comes from the mapping and is then filled in
                // recursively. When the mapping has no entry, the target shares the same
                // LoggingOptions instance as this node.
                duplicateTarget.LoggingOptions = (LoggingOptions)duplicateMapping[this.LoggingOptions];
                this.LoggingOptions.DuplicateInto(duplicateMapping[this.LoggingOptions], duplicateMapping);
            }
            else
            {
                duplicateTarget.LoggingOptions = this.LoggingOptions;
            }

            foreach (Variable item in this.Variables)
            {
                // Every variable must already have an entry in duplicateMapping, or the indexer
                // throws KeyNotFoundException. The mapping therefore has to be filled with husks
                // before DuplicateInto runs. The duplicate is added to the target before its
                // contents are filled in, which keeps the source order.
                var duplicateItem = duplicateMapping[item];
                duplicateTarget.Variables.Add((Variable)duplicateItem);
                item.DuplicateInto(duplicateItem, duplicateMapping);
            }

            foreach (IEventHandler item in this.EventHandlers)
            {
                var duplicateItem = duplicateMapping[item];
                duplicateTarget.EventHandlers.Add((IEventHandler)duplicateItem);
                item.DuplicateInto(duplicateItem, duplicateMapping);
            }

            // The same UnencodedXml instance is shared with the duplicate, not copied.
            duplicateTarget.ObjectData = this.ObjectData;

            foreach (PropertyExpression item in this.Expressions)
            {
                var duplicateItem = duplicateMapping[item];
                duplicateTarget.Expressions.Add((PropertyExpression)duplicateItem);
                item.DuplicateInto(duplicateItem, duplicateMapping);
            }

        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            int index = input.IndexOf(@"/", System.StringComparison.Ordinal);
            if (index < 0)
            {
                switch (input)
                {
                    case @"{http://www.w3.org/2000/xmlns/}DTS": return typeof(Executable).GetProperty("DtsNamespace");
                    case @"{www.microsoft.com/SqlServer/Dts}ExecutableType": return typeof(Executable).GetProperty("ExecutableType");
                    case @"{www.microsoft.com/SqlServer/Dts}LoggingOptions": return typeof(Executable).GetProperty("LoggingOptions");
                    case @"Variables": return typeof(Executable).GetProperty("Variables");
                    case @"EventHandlers": return typeof(Executable).GetProperty("EventHandlers");
                    case @"{www.microsoft.com/SqlServer/Dts}ObjectData": return typeof(Executable).GetProperty("ObjectData");
                    case @"Expressions": return typeof(Executable).GetProperty("Expressions");
                }
            }
            else
            {
                string prefix = input.Substring(0, index);
                string xmlSuffix = input.Substring(index + 1);
                switch (prefix)
                {
                    case @"{www.microsoft.com/SqlServer/Dts}LoggingOptions": return LoggingOptions.GetReflectionInfoFromXmlParsePath(xmlSuffix);
                }
            }

            // Paths not matched here are resolved by PropertyProvider's lookup.
            return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // An Executable can only sit in the Executables property of the three container types.
            return new List<System.Reflection.PropertyInfo>()
            {
                typeof(Container).GetProperty("Executables"),
                typeof(Container2008).GetProperty("Executables"),
                typeof(Container2012).GetProperty("Executables"),
            };
        }

        public override bool StructureEquals(object value)
        {
            // A null value or one that is not an Executable compares unequal.
            Executable otherTyped = value as Executable;
            return otherTyped != null && StructureEquals(otherTyped);
        }

        private bool StructureEquals(Executable value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            // Strings compare by value, so a null and an empty string differ.
            if (this.DtsNamespace != value.DtsNamespace)
            {
                return false;
            }

            if (this.ExecutableType != value.ExecutableType)
            {
                return false;
            }

            if (!Object.ReferenceEquals(this.LoggingOptions, value.LoggingOptions))
            {
                // Unequal references pass only when this side is non-null and structurally equal
                // to the other.
                if (this.LoggingOptions == null ||
                     !((AstNode)this.LoggingOptions).StructureEquals(value.LoggingOptions)
                )
                {
                    return false;
                }

            }

            // Collections must have equal counts and match position by position, so the same items
            // in a different order compare unequal.
            if (this.Variables.Count != value.Variables.Count)
            {
                return false;
            }
            for (int index = 0; index < this.Variables.Count; index++)
            {
                if (!Object.ReferenceEquals(this.Variables[index], value.Variables[index]))
                {
                    if (this.Variables[index] == null ||
                         !((AstNode)this.Variables[index]).StructureEquals(value.Variables[index])
                    )
                    {
                        return false;
                    }

                }
            }
            if (this.EventHandlers.Count != value.EventHandlers.Count)
            {
                return false;
            }
            for (int index = 0; index < this.EventHandlers.Count; index++)
            {
                // Event handlers match only when they are the very same instances at each index.
                // Structural equality is not tried for them.
                if (!Object.ReferenceEquals(this.EventHandlers[index], value.EventHandlers[index]))
                {
                    return false;
                }
            }

            if (this.ObjectData != value.ObjectData)
            {
                return false;
            }

            if (this.Expressions.Count != value.Expressions.Count)
            {
                return false;
            }
            for (int index = 0; index < this.Expressions.Count; index++)
            {
                if (!Object.ReferenceEquals(this.Expressions[index], value.Expressions[index]))
                {
                    if (this.Expressions[index] == null ||
                         !((AstNode)this.Expressions[index]).StructureEquals(value.Expressions[index])
                    )
                    {
                        return false;
                    }

                }
            }
                        
            return true;
        }

        public static new string FriendlyTypeNameStatic
        { 
            get
            { 
                return "Executable";
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }
        
        /// <summary>
        /// Enumerates all nodes referenced by this node and any defined child/collection nodes.
        /// </summary>
        /// <returns>
        /// Enumerator of all nodes referenced by this node and any defined child/collection nodes.
        /// </returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // Base references come first, then logging options, variables and expressions. Event
            // handlers are not walked here.
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> references = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            references.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            if (this.LoggingOptions != null)
            {
                references.AddRange(this.LoggingOptions.GetAllItemsReferencedByDefinedSuccessors());
            }
            
            foreach (Variable child in this.Variables)
            {
                references.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            
            foreach (PropertyExpression child in this.Expressions)
            {
                references.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
            }
            
            return references;
        }        
        
        /// <summary>
        /// Handles the parsing of a particular attribute using the supplied context.
        /// </summary>
        /// <param name="attribute">Xml attribute to be parsed.</param>
        /// <param name="context">Contextual information about how to handle the parsing of the attribute into the AST model.</param>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "{http://www.w3.org/2000/xmlns/}DTS")
            {
                this.DtsNamespace = attribute.Value;
                // Attaching this node and the property name to the source attribute links the XML
                // back to the property it filled.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DtsNamespace");
            }
            else if (attribute.Name == "{www.microsoft.com/SqlServer/Dts}ExecutableType")
            {
                this.ExecutableType = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ExecutableType");
            }
            else
            {
                // Attributes not recognized here are left to the base parser.
                base.ParseAttribute(attribute, context);
            }
        }

        /// <summary>
        /// Handles the parsing of a particular child element using the supplied context.
        /// </summary>
        /// <param name="child">Xml child to be parsed.</param>
        /// <param name="context">Contextual information about how to handle the parsing of the child into the AST model.</param>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}EventHandler"))
            {
                // The factory picks the concrete event-handler type from the context and element.
                // Mapping, file and tracking settings are stamped before parsing so the nested
                // parse sees them. The handler joins the collection only after it is fully parsed.
                IEventHandler eventHandler = EventHandler.CreateEventHandler(this, context.ContextParameter, child);
                eventHandler.BimlFile = context.BimlFile;
                eventHandler.XmlMapping.PropertyName = "EventHandlers";
                eventHandler.XmlMapping.FlowFile = context.BimlFile;
                eventHandler.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext eventHandlerContext = context.CreateSubContext(child, eventHandler);
                eventHandler.ParseInto(eventHandlerContext);
                this.EventHandlers.Add(eventHandler);
            }
            else if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}PropertyExpression"))
            {
                // Same order as for event handlers: stamp the mapping, parse, then add.
                PropertyExpression propertyExpression = new PropertyExpression(this);
                propertyExpression.BimlFile = context.BimlFile;
                propertyExpression.XmlMapping.PropertyName = "Expressions";
                propertyExpression.XmlMapping.FlowFile = context.BimlFile;
                propertyExpression.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext PropertyExpressionContext = context.CreateSubContext(child, propertyExpression);
                propertyExpression.ParseInto(PropertyExpressionContext);
                this.Expressions.Add(propertyExpression);
            }
            else if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}LoggingOptions"))
            {
                LoggingOptions loggingOptions = Model.ControlFlow.LoggingOptions.CreateLoggingOptions(this, context.ContextParameter, child);
                loggingOptions.BimlFile = context.BimlFile;
                // Unlike the other children, the XML element name is also stamped, because
                // LoggingOptions is a single property rather than a collection item.
                loggingOptions.XmlMapping.XmlElementName = "{www.microsoft.com/SqlServer/Dts}LoggingOptions";
                loggingOptions.XmlMapping.PropertyName = "LoggingOptions";
                loggingOptions.XmlMapping.FlowFile = context.BimlFile;
                loggingOptions.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext loggingOptionsContext = context.CreateSubContext(child, loggingOptions);
                loggingOptions.ParseInto(loggingOptionsContext);
                // Assigned after parsing, and a second LoggingOptions element replaces the first.
                this.LoggingOptions = loggingOptions;
            }
            else if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}ObjectData"))
            {
                // Stores the element's inner markup as unparsed text, without its own outer
                // ObjectData tag, since emission writes that tag around it. A
                // later ObjectData child replaces an earlier one.
                this.ObjectData = new UnencodedXml(string.Concat(child.Nodes()));
                child.AddAnnotation(this);
                child.AddAnnotation("ObjectData");
            }
            else if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}Variable"))
            {
                IVariable variable = Model.ControlFlow.Variable.CreateVariable(this, context.ContextParameter, child);
                variable.BimlFile = context.BimlFile;
                variable.XmlMapping.PropertyName = "Variables";
                variable.XmlMapping.FlowFile = context.BimlFile;
                variable.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext variableContext = context.CreateSubContext(child, variable);
                variable.ParseInto(variableContext);
                // The factory result must be a Variable, or this cast throws InvalidCastException.
                this.Variables.Add((Variable)variable);
            }
            else
            {
                // Child elements not recognized here are left to the base parser.
                base.ParseChild(child, context);
            }
        }
        
        /// <summary>
        /// Gets the default value for the DtsNamespace property.
        /// </summary>
        /// <value>The default value for this property.</value>
        public static string DtsNamespaceDefaultValue
        {
            get
            {
                // Null stands for "not set", and the attribute is then left out of the emitted
                // markup.
                return null;
            }
        }
        
        /// <summary>
        /// Gets the default value for the ExecutableType property.
        /// </summary>
        /// <value>The default value for this property.</value>
        public static string ExecutableTypeDefaultValue
        {
            get
            {
                return null;
            }
        }
        
        /// <summary>
        /// Static method that gets the default value for the specified property on this object.
        /// </summary>
        /// <param name="propertyName">The name of the property to get the default value of.</param>
        /// <returns>The default value for the specified property.</returns>
        public new static object GetDefaultValue(string propertyName)
        {
            if (propertyName == "DtsNamespace")
                return DtsNamespaceDefaultValue;
            if (propertyName == "ExecutableType")
                return ExecutableTypeDefaultValue;
            
            // Names not handled here fall back to PropertyProvider's defaults.
            return PropertyProvider.GetDefaultValue(propertyName);
        }
        
        /// <summary>
        /// Static method that gets the default value for the specified property on this object.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="propertyName">The name of the property to get the default value of.</param>
        /// <returns>The default value for the specified property.</returns>
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // This is an unboxing cast, so T must match the stored type exactly. For a value-type
            // T, a null default throws NullReferenceException.
            return (T) (GetDefaultValue(propertyName));
        }
        
        /// <summary>
        /// Serializes the node as a Biml string.
        /// </summary>
        /// <param name="builder">StringBuilder instance used to build the string.</param>
        /// <param name="indentCount">Indentiation count used for building the string.</param>
        /// <param name="includeDefaultNamespace">Whether to default the default Biml namespace or not.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = this.GetSchemaLocalName();
            // With no child nodes the element is self-closed. Otherwise the children are indented
            // one level deeper and followed by a closing tag.
            builder.Append(indentCount, @"<{0}", elementName);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(@" />");
                return;
            }
            builder.AppendLine(@">");
            this.GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, @"</{0}>", elementName);
        }
        
        /// <summary>
        /// Serializes the node as a Biml string.
        /// </summary>
        /// <param name="builder">StringBuilder instance used to build the string.</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Null attributes are omitted, and values are XML-escaped before being written.
            if (this.DtsNamespace != null)
            {
                builder.Append(" xmlns:DTS=\"{0}\"", UnencodedXml.EscapeXmlAttribute((this.DtsNamespace == null ? string.Empty : this.DtsNamespace.ToString())));
            }
            if (this.ExecutableType != null)
            {
                builder.Append(" DTS:ExecutableType=\"{0}\"", UnencodedXml.EscapeXmlAttribute((this.ExecutableType == null ? string.Empty : this.ExecutableType.ToString())));
            }
        }
        
        /// <summary>
        /// Serializes the node's children as a Biml string.
        /// </summary>
        /// <param name="builder">StringBuilder instance used to build the string.</param>
        /// <param name="indentCount">Indentiation count used for building the string.</param>
        /// <returns>True if children were included in the serialization, false otherwise.</returns>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasAnyContent = base.GetBimlChildFragment(builder, indentCount);
            // Children come after the base children, in this order: expressions, logging options,
            // object data.
            if (this.Expressions.Count > 0)
            {
                hasAnyContent = true;
                foreach (PropertyExpression subNode in this.Expressions)
                {
                    subNode.GetBimlFragment(builder, indentCount, false);
                }
            }
            if (this.LoggingOptions != null)
            {
                hasAnyContent = true;
                this.LoggingOptions.GetBimlFragment(builder, indentCount, false);
            }
            hasAnyContent = true;
            if (this.ObjectData != null)
            {
                // ObjectData text is written as-is, without escaping.
                builder.AppendLine(indentCount, @"<DTS:ObjectData>{0}</DTS:ObjectData>", this.ObjectData == null ? string.Empty : this.ObjectData.ToString());
            }
            return hasAnyContent;
        }
        
        /// <summary>
        /// Offers the node a chance to evaluate whether they have any nodes to print as Biml
        /// </summary>
        /// <returns>True if node as any Biml children</returns>
        protected override bool HasAnyBimlChildNodes()
        {
            // Any non-empty collection or any set child forces the long element form.
            return this.Variables.Count > 0 || this.EventHandlers.Count > 0 || this.Expressions.Count > 0 || this.LoggingOptions != null || this.ObjectData != null || base.HasAnyBimlChildNodes();
        }

        #region Forced Code Gen Interface Implementation

        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // The explicit interface member forwards to the base implementation.
            base.ForceNotifyPropertyChanged(propertyName);
        }

        #endregion
    }
}
