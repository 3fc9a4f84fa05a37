/*
 * Holds the settings and child nodes that all task nodes share, and carries them between parsed
 * Biml XML, the in-memory node tree, Biml text and JSON. Parsing goes through ParseAttribute and
 * ParseChild, which match one attribute or element name and hand the value to a property setter,
 * and setters in turn go through SetValue or SetChild. The emit, duplicate, merge, lookup and
 * equality overrides each walk the same fields in nearly the same order. Every override calls its
 * base version first, so members of AstNamedNode are handled before the task's own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public abstract partial class AstTaskNode : AstNamedNode, IScopeBoundary
    {
        /// <summary>
        /// Each settable member has a backing field plus a paired int counter, and both are passed
        /// by reference to SetValue or SetChild in the setter. Assign through the property rather
        /// than the field so that counter is always handed along.
        /// </summary>
        private AstTaskflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private VulcanCollection<AstLogEventNode> _logEvents;
        private bool _delayValidation;
        private int _delayValidationSetCount;
        private bool _disabled;
        private int _disabledSetCount;
        /// <summary>
        /// The starting values in this block (UseParentSetting, None, Serializable, Supported, -1
        /// and 1) reappear as the default arguments in GetBimlAttributeFragment and GetJson. A
        /// changed initializer needs the same change in both places.
        /// </summary>
        private LoggingMode _loggingMode = LoggingMode.UseParentSetting;
        private int _loggingModeSetCount;
        private VulcanCollection<AstVariableNode> _variables;
        private VulcanCollection<AstPropertyExpressionNode> _expressions;
        private AstTaskflowPrecedenceConstraintsNode _precedenceConstraints;
        private int _precedenceConstraintsSetCount;
        private VulcanCollection<AstTaskEventHandlerNode> _events;
        private bool _disableEventHandlers;
        private int _disableEventHandlersSetCount;
        private bool _failPackageOnFailure;
        private int _failPackageOnFailureSetCount;
        private bool _failParentOnFailure;
        private int _failParentOnFailureSetCount;
        private ForceExecutionResult _forceExecutionResult = ForceExecutionResult.None;
        private int _forceExecutionResultSetCount;
        private TransactionIsolationLevel _isolationLevel = TransactionIsolationLevel.Serializable;
        private int _isolationLevelSetCount;
        private TransactionOption _transactionOption = TransactionOption.Supported;
        private int _transactionOptionSetCount;
        /// <summary>
        /// -1 is the starting LocaleId; it is also the default passed when emitting and writing
        /// JSON for this attribute.
        /// </summary>
        private int _localeId = -1;
        private int _localeIdSetCount;
        /// <summary>
        /// MaximumErrorCount starts at 1, not 0, and 1 is the default given to the emitters below.
        /// </summary>
        private int _maximumErrorCount = 1;
        private int _maximumErrorCountSetCount;
        private VulcanCollection<AstLogProviderBaseNode> _logProviders;

        /// <summary>
        /// The collections are created here and no shown code reassigns them, so the null checks in
        /// DefinedAstNodes never fail for a constructed node. OutputPath is always created and
        /// named "Output", so a new task has an output path without any markup.
        /// PrecedenceConstraints, by contrast, stays null until parsed or assigned.
        /// </summary>
        protected AstTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The string passed to CreateCollection matches the collection's property name, as
            // GetPropertyValue uses it.
            _logEvents = CreateCollection<AstLogEventNode>("LogEvents");
            _variables = CreateCollection<AstVariableNode>("Variables");
            _expressions = CreateCollection<AstPropertyExpressionNode>("Expressions");
            _events = CreateCollection<AstTaskEventHandlerNode>("Events");
            _logProviders = CreateCollection<AstLogProviderBaseNode>("LogProviders");
            // The output path gets this task as its parent item and is assigned through the
            // property, so it passes through SetChild like any later assignment.
            OutputPath = new AstTaskflowOutputPathNode(this) { Name = "Output" };
        }

        /// <summary>
        /// OutputPath is bound as a child definition but is handled neither by ParseChild nor by
        /// GetBimlChildFragment below; it comes from the constructor, duplication or merging.
        /// </summary>
        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstTaskflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            // Child-node properties use SetChild, not SetValue; both receive the field, the new
            // value, the property name and the counter.
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("LogEvent", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstLogEventNode> LogEvents
        {
            // Collection properties are get-only, so callers add and remove items rather than swap
            // the collection; parsing, duplication and merging all fill the existing instance.
            get { return _logEvents; }
        }

        [AstXNameBinding("DelayValidation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DelayValidation
        {
            get { return _delayValidation; }
            set { SetValue(ref _delayValidation, value, "DelayValidation", ref _delayValidationSetCount); }
        }

        [AstXNameBinding("Disabled", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool Disabled
        {
            get { return _disabled; }
            set { SetValue(ref _disabled, value, "Disabled", ref _disabledSetCount); }
        }

        [AstXNameBinding("LoggingMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public LoggingMode LoggingMode
        {
            get { return _loggingMode; }
            set { SetValue(ref _loggingMode, value, "LoggingMode", ref _loggingModeSetCount); }
        }

        [AstXNameBinding("Variable", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstVariableNode> Variables
        {
            get { return _variables; }
        }

        [AstXNameBinding("Expression", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPropertyExpressionNode> Expressions
        {
            get { return _expressions; }
        }

        [AstXNameBinding("PrecedenceConstraints", PropertyRole.Definition, SchemaType.Child, false)]
        public AstTaskflowPrecedenceConstraintsNode PrecedenceConstraints
        {
            get { return _precedenceConstraints; }
            set { SetChild(ref _precedenceConstraints, value, "PrecedenceConstraints", ref _precedenceConstraintsSetCount); }
        }

        [AstXNameBinding("Event", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTaskEventHandlerNode> Events
        {
            get { return _events; }
        }

        [AstXNameBinding("DisableEventHandlers", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DisableEventHandlers
        {
            get { return _disableEventHandlers; }
            set { SetValue(ref _disableEventHandlers, value, "DisableEventHandlers", ref _disableEventHandlersSetCount); }
        }

        [AstXNameBinding("FailPackageOnFailure", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FailPackageOnFailure
        {
            get { return _failPackageOnFailure; }
            set { SetValue(ref _failPackageOnFailure, value, "FailPackageOnFailure", ref _failPackageOnFailureSetCount); }
        }

        [AstXNameBinding("FailParentOnFailure", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FailParentOnFailure
        {
            get { return _failParentOnFailure; }
            set { SetValue(ref _failParentOnFailure, value, "FailParentOnFailure", ref _failParentOnFailureSetCount); }
        }

        [AstXNameBinding("ForceExecutionResult", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ForceExecutionResult ForceExecutionResult
        {
            get { return _forceExecutionResult; }
            set { SetValue(ref _forceExecutionResult, value, "ForceExecutionResult", ref _forceExecutionResultSetCount); }
        }

        [AstXNameBinding("IsolationLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TransactionIsolationLevel IsolationLevel
        {
            get { return _isolationLevel; }
            set { SetValue(ref _isolationLevel, value, "IsolationLevel", ref _isolationLevelSetCount); }
        }

        [AstXNameBinding("TransactionOption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TransactionOption TransactionOption
        {
            get { return _transactionOption; }
            set { SetValue(ref _transactionOption, value, "TransactionOption", ref _transactionOptionSetCount); }
        }

        [AstXNameBinding("LocaleId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LocaleId
        {
            get { return _localeId; }
            set { SetValue(ref _localeId, value, "LocaleId", ref _localeIdSetCount); }
        }

        [AstXNameBinding("MaximumErrorCount", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaximumErrorCount
        {
            get { return _maximumErrorCount; }
            set { SetValue(ref _maximumErrorCount, value, "MaximumErrorCount", ref _maximumErrorCountSetCount); }
        }

        /// <summary>
        /// One binding per concrete log provider type; these five element names must stay in step
        /// with the switch in CreateAstLogProviderBaseNodeItem.
        /// </summary>
        [AstXNameBinding("TextLogProvider", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTextLogProviderNode))]
        [AstXNameBinding("XmlLogProvider", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstXmlLogProviderNode))]
        [AstXNameBinding("SqlServerLogProvider", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstSqlServerLogProviderNode))]
        [AstXNameBinding("WindowsEventLogProvider", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstWindowsEventLogProviderNode))]
        [AstXNameBinding("ProfilerLogProvider", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstProfilerLogProviderNode))]
        public VulcanCollection<AstLogProviderBaseNode> LogProviders
        {
            get { return _logProviders; }
        }

        /// <summary>
        /// Hidden from property grids and editors, and not parsed, emitted, duplicated, merged,
        /// looked up by name or compared anywhere in this class.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            get { return _importedScopeChildren; }
        }

        /// <summary>
        /// Built with new, not CreateCollection, so unlike the other collections it gets no
        /// property name; it is readonly and never null.
        /// </summary>
        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        /// <summary>
        /// The new modifier hides the inherited static of the same name; a call through the base
        /// type still resolves to the base version.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTaskNode"; }
        }

        /// <summary>
        /// Each branch handles one attribute and returns at once, so only an unmatched name reaches
        /// the base class. The comparison converts the string to an XName with no namespace, so an
        /// attribute carrying a namespace matches none of these branches.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DelayValidation")
            {
                // The lambda assigns through the property setter, so a parsed value goes through
                // SetValue exactly as a value set in code does.
                ParseAttributeValue<bool>(attribute, "DelayValidation", value => DelayValidation = value);
                return;
            }

            if (attribute.Name == "Disabled")
            {
                ParseAttributeValue<bool>(attribute, "Disabled", value => Disabled = value);
                return;
            }

            if (attribute.Name == "LoggingMode")
            {
                // Enum attributes are parsed by the same generic helper with the enum type as its
                // argument; for example "UseParentSetting" would yield
                // LoggingMode.UseParentSetting.
                ParseAttributeValue<LoggingMode>(attribute, "LoggingMode", value => LoggingMode = value);
                return;
            }

            if (attribute.Name == "DisableEventHandlers")
            {
                ParseAttributeValue<bool>(attribute, "DisableEventHandlers", value => DisableEventHandlers = value);
                return;
            }

            if (attribute.Name == "FailPackageOnFailure")
            {
                ParseAttributeValue<bool>(attribute, "FailPackageOnFailure", value => FailPackageOnFailure = value);
                return;
            }

            if (attribute.Name == "FailParentOnFailure")
            {
                ParseAttributeValue<bool>(attribute, "FailParentOnFailure", value => FailParentOnFailure = value);
                return;
            }

            if (attribute.Name == "ForceExecutionResult")
            {
                ParseAttributeValue<ForceExecutionResult>(attribute, "ForceExecutionResult", value => ForceExecutionResult = value);
                return;
            }

            if (attribute.Name == "IsolationLevel")
            {
                ParseAttributeValue<TransactionIsolationLevel>(attribute, "IsolationLevel", value => IsolationLevel = value);
                return;
            }

            if (attribute.Name == "TransactionOption")
            {
                ParseAttributeValue<TransactionOption>(attribute, "TransactionOption", value => TransactionOption = value);
                return;
            }

            if (attribute.Name == "LocaleId")
            {
                ParseAttributeValue<int>(attribute, "LocaleId", value => LocaleId = value);
                return;
            }

            if (attribute.Name == "MaximumErrorCount")
            {
                ParseAttributeValue<int>(attribute, "MaximumErrorCount", value => MaximumErrorCount = value);
                return;
            }

            // Reached for any attribute not listed above, including those the base class defines
            // such as the node's name.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Each recognised wrapper element is handled and the method returns; any other child goes
        /// to the base class. IsElement also receives the parser context, so matching is not a
        /// plain name comparison here.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "LogEvents", context))
            {
                // The factory builds a new node, parented to this task, only for an inner element
                // named "LogEvent" and returns null for any other name. The Variables, Expressions
                // and Events branches follow the same pattern.
                ParseCollection<AstLogEventNode>(child, LogEvents, context, elementName => elementName == "LogEvent" ? new AstLogEventNode(this) : null);
                return;
            }

            if (IsElement(child, "Variables", context))
            {
                ParseCollection<AstVariableNode>(child, Variables, context, elementName => elementName == "Variable" ? new AstVariableNode(this) : null);
                return;
            }

            if (IsElement(child, "Expressions", context))
            {
                ParseCollection<AstPropertyExpressionNode>(child, Expressions, context, elementName => elementName == "Expression" ? new AstPropertyExpressionNode(this) : null);
                return;
            }

            if (IsElement(child, "PrecedenceConstraints", context))
            {
                // PrecedenceConstraints is a single child, so the parsed node replaces the
                // property value instead of being added to a collection; a second such element
                // would replace the first.
                PrecedenceConstraints = ParseSingleton<AstTaskflowPrecedenceConstraintsNode>(child, "PrecedenceConstraints", context, elementName => new AstTaskflowPrecedenceConstraintsNode(this));
                return;
            }

            if (IsElement(child, "Events", context))
            {
                ParseCollection<AstTaskEventHandlerNode>(child, Events, context, elementName => elementName == "Event" ? new AstTaskEventHandlerNode(this) : null);
                return;
            }

            if (IsElement(child, "LogProviders", context))
            {
                // Log providers are polymorphic, so the factory picks the subtype from the element
                // name instead of always building one type.
                ParseCollection<AstLogProviderBaseNode>(child, LogProviders, context, CreateAstLogProviderBaseNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new provider node parented to this task; for example
        /// "XmlLogProvider" yields an AstXmlLogProviderNode. Any name outside the five cases
        /// returns null.
        /// </summary>
        private AstLogProviderBaseNode CreateAstLogProviderBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TextLogProvider":
                    return new AstTextLogProviderNode(this);
                case "XmlLogProvider":
                    return new AstXmlLogProviderNode(this);
                case "SqlServerLogProvider":
                    return new AstSqlServerLogProviderNode(this);
                case "WindowsEventLogProvider":
                    return new AstWindowsEventLogProviderNode(this);
                case "ProfilerLogProvider":
                    return new AstProfilerLogProviderNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes attributes after the base ones, in a fixed order. Each call gets the property
        /// value and, as its last argument, the same value the backing field starts with.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "DelayValidation", DelayValidation, default(bool));
            EmitAttribute(builder, "Disabled", Disabled, default(bool));
            EmitAttribute(builder, "LoggingMode", LoggingMode, LoggingMode.UseParentSetting);
            EmitAttribute(builder, "DisableEventHandlers", DisableEventHandlers, default(bool));
            EmitAttribute(builder, "FailPackageOnFailure", FailPackageOnFailure, default(bool));
            EmitAttribute(builder, "FailParentOnFailure", FailParentOnFailure, default(bool));
            EmitAttribute(builder, "ForceExecutionResult", ForceExecutionResult, ForceExecutionResult.None);
            EmitAttribute(builder, "IsolationLevel", IsolationLevel, TransactionIsolationLevel.Serializable);
            EmitAttribute(builder, "TransactionOption", TransactionOption, TransactionOption.Supported);
            EmitAttribute(builder, "LocaleId", LocaleId, -1);
            EmitAttribute(builder, "MaximumErrorCount", MaximumErrorCount, 1);
        }

        /// <summary>
        /// Returns whether any child content was written, combining the base result with each
        /// emitter's result.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call sits left of the || so it always runs; written the other way round,
            // short-circuiting would skip every later collection once hasChildren became true. For
            // example, if the base returns true, LogEvents is still written.
            hasChildren = EmitCollection(builder, indentCount, "LogEvents", LogEvents) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Variables", Variables) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Expressions", Expressions) || hasChildren;
            // EmitChild receives PrecedenceConstraints even when it is null; OutputPath is not
            // written here at all.
            hasChildren = EmitChild(builder, indentCount, PrecedenceConstraints) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Events", Events) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "LogProviders", LogProviders) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Answers the same question as GetBimlChildFragment without writing anything: a
            // non-empty collection or a non-null PrecedenceConstraints counts, while OutputPath is
            // not considered.
            return LogEvents.Count > 0 || Variables.Count > 0 || Expressions.Count > 0 || PrecedenceConstraints != null || Events.Count > 0 || LogProviders.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Lists the nodes this task directly defines: the base list first, then log events,
        /// variables, expressions, precedence constraints, event handlers, log providers and, last,
        /// the output path. Callers that rely on this order see OutputPath at the end although it
        /// is declared first.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Items are appended to the list the base returns rather than to a new one.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_logEvents != null)
            {
                foreach (AstLogEventNode item in _logEvents)
                {
                    list.Add(item);
                }
            }
            if (_variables != null)
            {
                foreach (AstVariableNode item in _variables)
                {
                    list.Add(item);
                }
            }
            if (_expressions != null)
            {
                foreach (AstPropertyExpressionNode item in _expressions)
                {
                    list.Add(item);
                }
            }
            // Unlike the collections, PrecedenceConstraints is read through its property and may
            // be null for a task with none defined.
            if (PrecedenceConstraints != null)
            {
                list.Add(PrecedenceConstraints);
            }
            if (_events != null)
            {
                foreach (AstTaskEventHandlerNode item in _events)
                {
                    list.Add(item);
                }
            }
            if (_logProviders != null)
            {
                foreach (AstLogProviderBaseNode item in _logProviders)
                {
                    list.Add(item);
                }
            }
            // The output path is checked for null because the property setter accepts null even
            // though the constructor always creates one.
            if (_outputPath != null)
            {
                list.Add(_outputPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so for a target that is not an AstTaskNode
            // the base members are already copied when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // This replaces the output path the target's constructor created with a duplicate of
            // this node's output path.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            DuplicateCollection(LogEvents, result.LogEvents, duplicateMapping);
            result.DelayValidation = DelayValidation;
            result.Disabled = Disabled;
            result.LoggingMode = LoggingMode;
            DuplicateCollection(Variables, result.Variables, duplicateMapping);
            DuplicateCollection(Expressions, result.Expressions, duplicateMapping);
            // If this task has no precedence constraints, whatever DuplicateChild returns for null
            // is assigned, clearing the target's value.
            result.PrecedenceConstraints = DuplicateChild(PrecedenceConstraints, duplicateMapping);
            DuplicateCollection(Events, result.Events, duplicateMapping);
            result.DisableEventHandlers = DisableEventHandlers;
            result.FailPackageOnFailure = FailPackageOnFailure;
            result.FailParentOnFailure = FailParentOnFailure;
            result.ForceExecutionResult = ForceExecutionResult;
            result.IsolationLevel = IsolationLevel;
            result.TransactionOption = TransactionOption;
            result.LocaleId = LocaleId;
            result.MaximumErrorCount = MaximumErrorCount;
            DuplicateCollection(LogProviders, result.LogProviders, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an argument that is not an AstTaskNode throws
            // InvalidCastException, after the base merge has already run.
            var node = (AstTaskNode)frameworkItem;
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            MergeCollection(LogEvents, node.LogEvents, unboundReferences, mergeBoundXObjects);
            // Every scalar is taken from the incoming node without checking the set counters, so a
            // default there replaces a non-default value here.
            DelayValidation = node.DelayValidation;
            Disabled = node.Disabled;
            LoggingMode = node.LoggingMode;
            MergeCollection(Variables, node.Variables, unboundReferences, mergeBoundXObjects);
            MergeCollection(Expressions, node.Expressions, unboundReferences, mergeBoundXObjects);
            PrecedenceConstraints = MergeChild(PrecedenceConstraints, node.PrecedenceConstraints, unboundReferences, mergeBoundXObjects);
            MergeCollection(Events, node.Events, unboundReferences, mergeBoundXObjects);
            DisableEventHandlers = node.DisableEventHandlers;
            FailPackageOnFailure = node.FailPackageOnFailure;
            FailParentOnFailure = node.FailParentOnFailure;
            ForceExecutionResult = node.ForceExecutionResult;
            IsolationLevel = node.IsolationLevel;
            TransactionOption = node.TransactionOption;
            LocaleId = node.LocaleId;
            MaximumErrorCount = node.MaximumErrorCount;
            MergeCollection(LogProviders, node.LogProviders, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DelayValidation", DelayValidation);
            EmitAttributeXml(propertyName, "Disabled", Disabled);
            EmitAttributeXml(propertyName, "LoggingMode", LoggingMode);
            EmitAttributeXml(propertyName, "DisableEventHandlers", DisableEventHandlers);
            EmitAttributeXml(propertyName, "FailPackageOnFailure", FailPackageOnFailure);
            EmitAttributeXml(propertyName, "FailParentOnFailure", FailParentOnFailure);
            EmitAttributeXml(propertyName, "ForceExecutionResult", ForceExecutionResult);
            EmitAttributeXml(propertyName, "IsolationLevel", IsolationLevel);
            EmitAttributeXml(propertyName, "TransactionOption", TransactionOption);
            EmitAttributeXml(propertyName, "LocaleId", LocaleId);
            EmitAttributeXml(propertyName, "MaximumErrorCount", MaximumErrorCount);
            EmitChildXml(propertyName, "PrecedenceConstraints", PrecedenceConstraints);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "LogEvents":
                    return LogEvents;
                case "DelayValidation":
                    return DelayValidation;
                case "Disabled":
                    return Disabled;
                case "LoggingMode":
                    return LoggingMode;
                case "Variables":
                    return Variables;
                case "Expressions":
                    return Expressions;
                case "PrecedenceConstraints":
                    return PrecedenceConstraints;
                case "Events":
                    return Events;
                case "DisableEventHandlers":
                    return DisableEventHandlers;
                case "FailPackageOnFailure":
                    return FailPackageOnFailure;
                case "FailParentOnFailure":
                    return FailParentOnFailure;
                case "ForceExecutionResult":
                    return ForceExecutionResult;
                case "IsolationLevel":
                    return IsolationLevel;
                case "TransactionOption":
                    return TransactionOption;
                case "LocaleId":
                    return LocaleId;
                case "MaximumErrorCount":
                    return MaximumErrorCount;
                case "LogProviders":
                    return LogProviders;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through every call so each helper can
            // tell whether a member has already been written and a comma is needed before the next
            // one.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "LogEvents", LogEvents);
            // Scalar values carry their starting value as the last argument, the same defaults
            // used in GetBimlAttributeFragment; collections and children instead receive the full
            // set of include flags.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DelayValidation", DelayValidation, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Disabled", Disabled, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LoggingMode", LoggingMode, LoggingMode.UseParentSetting);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Variables", Variables);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Expressions", Expressions);
            // PrecedenceConstraints is written as a single child object; OutputPath gets no call
            // in this method.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PrecedenceConstraints", PrecedenceConstraints);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Events", Events);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DisableEventHandlers", DisableEventHandlers, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FailPackageOnFailure", FailPackageOnFailure, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FailParentOnFailure", FailParentOnFailure, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ForceExecutionResult", ForceExecutionResult, ForceExecutionResult.None);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsolationLevel", IsolationLevel, TransactionIsolationLevel.Serializable);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TransactionOption", TransactionOption, TransactionOption.Supported);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LocaleId", LocaleId, -1);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaximumErrorCount", MaximumErrorCount, 1);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "LogProviders", LogProviders);
        }

        /// <summary>
        /// Compares structure rather than identity: a null value or one of another type is unequal,
        /// and the base comparison must also succeed.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Members are compared in declaration order and the && chain stops at the first
            // difference; child nodes and collections use their structural helpers, while plain
            // values use object.Equals on boxed values, so enum members match by value.
            return ChildStructureEquals(OutputPath, node.OutputPath)
                && CollectionStructureEquals(LogEvents, node.LogEvents)
                && Equals(DelayValidation, node.DelayValidation)
                && Equals(Disabled, node.Disabled)
                && Equals(LoggingMode, node.LoggingMode)
                && CollectionStructureEquals(Variables, node.Variables)
                && CollectionStructureEquals(Expressions, node.Expressions)
                && ChildStructureEquals(PrecedenceConstraints, node.PrecedenceConstraints)
                && CollectionStructureEquals(Events, node.Events)
                && Equals(DisableEventHandlers, node.DisableEventHandlers)
                && Equals(FailPackageOnFailure, node.FailPackageOnFailure)
                && Equals(FailParentOnFailure, node.FailParentOnFailure)
                && Equals(ForceExecutionResult, node.ForceExecutionResult)
                && Equals(IsolationLevel, node.IsolationLevel)
                && Equals(TransactionOption, node.TransactionOption)
                && Equals(LocaleId, node.LocaleId)
                && Equals(MaximumErrorCount, node.MaximumErrorCount)
                && CollectionStructureEquals(LogProviders, node.LogProviders);
        }
    }
}
