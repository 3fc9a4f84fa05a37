/*
 * Represents a dataflow input that owns an ordered list of InputColumn children. Both constructors
 * create that list before anything else can touch it. Columns enter the list from the XML parser
 * or from duplication; each add or remove defines or undefines the column's symbol and then raises
 * change notifications. The node can also resolve XML parse paths to reflection info, compare its
 * structure with another Input and write itself back out as Biml. Copying, merging and incremental
 * XML emission are not supported and always throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using Ixvatro.Biml;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Dataflow;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Output;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;


namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    public
     partial class Input :
    InputOutputBase
    {

        public new AstDataflowInputPathNode AstDataflowInputPathNode { get; set; }
        public Input(
                IFrameworkItem parentItem,
                Ixvatro.Biml.SsisEmitter.IR.Context context)
            : base(parentItem, context)
        {
            // The column collection must exist before parsing, DefinedAstNodes or Biml output run,
            // because those read it without a null check (only DefinedAstNodes checks).
            InitializeAstNode();

        }
        public Input(
                IFrameworkItem parentItem)
            : base(parentItem)
        {
            // This overload takes no context and is the one DuplicateHusk uses; it still needs the
            // same collection setup.
            InitializeAstNode();

        }
        /// <summary>
        /// When the parent is a PipelinePropertyProvider, the parent's RefId is used as a prefix.
        /// For example, parent RefId "Comp1" and Name "In" give "Comp1.Inputs[In]". Any other
        /// parent yields the bare Name. Formatting uses the current culture.
        /// </summary>
        public override string RefId
        {
            get
            {
                if (ParentItem is PipelinePropertyProvider parent)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0}.Inputs[{1}]", parent.RefId, Name);
                }
                return Name;
            }
        }
        /// <summary>
        /// Assigned once in InitializeAstNode and exposed without a setter, so the collection
        /// instance stays fixed while its contents change.
        /// </summary>
        private VulcanCollection<InputColumn>  _inputColumns;
        /// <summary>
        /// Binds the "inputColumn" XML element name to this property as a list of child nodes.
        /// </summary>
        [AstXNameBinding("inputColumn", PropertyRole.Child, SchemaType.List, true)]

        public VulcanCollection<InputColumn> inputColumns { get { return _inputColumns; } }
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override object GetPropertyValue(string propertyName)
        {
            // Name-based lookup for reflective property access; any other name is resolved by the
            // base class.
            if(propertyName == "inputColumns") {return inputColumns;}
            
            return base.GetPropertyValue(propertyName);
        }
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override void NotifyCollectionPropertyChanged(
                object sender,
                string propertyName,
                NotifyCollectionChangedEventArgs e)
        {
            // The local handler runs before the base class sees the change, so symbols are already
            // updated when the base is notified.
            if(propertyName == "inputColumns") {_inputColumns_CollectionChanged(sender, e);}

            base.NotifyCollectionPropertyChanged(
                    sender,
                    propertyName,
                    e);
        }
        /// <summary>
        /// Remove undefines old items, Add defines new ones, and Replace does both, undefining
        /// first. Other actions such as Move or Reset skip both loops but are still forwarded.
        /// </summary>
        private void _inputColumns_CollectionChanged(
                object sender,
                NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((IReferenceableItem)oldItem).Undefine();
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Each new item must implement both IReferenceableItem and
                // IXObjectMappingProvider, or the casts throw InvalidCastException.
                foreach (IReferenceableItem newItem in e.NewItems)
                {
                    ((IXObjectMappingProvider)newItem).XmlMapping.PropertyName = "inputColumns";
                    newItem.DefineSymbol();
                }
            }

            // Listeners on this node are raised first, then the optional notification target if
            // one is set.
            VulcanOnCollectionPropertyChanged("inputColumns", e);
            PropertyChangeNotificationTarget?.NotifyCollectionPropertyChanged(this, "inputColumns", e);
        }
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override void CopyFrom(
                IFrameworkItem frameworkItem,
                UnboundReferences unboundReferences)
        {
            // Always throws; callers must not rely on copying this node type.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override void MergeFrom(
                IFrameworkItem frameworkItem,
                UnboundReferences unboundReferences,
                bool mergeBoundXObjects)
        {
            // Always throws, whatever the mergeBoundXObjects flag.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Always throws; only whole-node emission through GetBimlFragment is available.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override void EmitXmlForProperty(
                string propertyName,
                int index)
        {
            // Always throws for every property name and index.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        private void InitializeAstNode()
        {
            // Setting ParentItem and PropertyName ties the collection, and the items later added
            // to it, back to this node under the "inputColumns" property.
            _inputColumns = new VulcanCollection<InputColumn>(){ParentItem = this, PropertyName = "inputColumns"};

        }
        /// <summary>
        /// Collects the base nodes first and then each input column in list order; a fresh
        /// collection is returned on every call.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            var result = new VulcanCollection<IFrameworkItem>( );
            result.AddRange(base.DefinedAstNodes());
            if(_inputColumns != null)
            {
                foreach (var item in _inputColumns)
                {
                    result.Add(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Get friendly schema element name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            // When mapped under a parent's "inputs" property, the element is written as "input";
            // any other mapping uses the base name.
            if(XmlMapping.PropertyName == "inputs") {
                return "input";
            }
            return base.GetSchemaLocalName();
        }
        /// <summary>
        /// Get the Scope Boundaries where binding symbols will be defined for bindings that child nodes exist in.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Child bindings are scoped to this node's own boundary only.
            return new List<IScopeBoundary>(){ScopeBoundary};
        }
        /// <inheritdoc/>
        public override IFrameworkItem Duplicate()
        {
            // All Duplicate overloads funnel into the two-argument version; the parentless forms
            // reuse the current parent, and the single-argument form starts an empty mapping.
            return Duplicate(ParentItem);
        }
        /// <inheritdoc/>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }
        /// <inheritdoc/>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        /// <inheritdoc/>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override IFrameworkItem Duplicate(
                IFrameworkItem parentItem,
                Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The lookups that follow require the mapping to hold an entry for this node and for
            // each input column after this call; a missing key throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];

        }
        /// <inheritdoc/>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override void DuplicateInto(
                IFrameworkItem targetItem,
                Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so base state is written even if the check
            // then fails. A null target also fails the check, because IsAssignableFrom(null) is
            // false.
            base.DuplicateInto(targetItem, duplicateMapping);
            if(!typeof(Input).IsAssignableFrom(targetItem?.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            var strongTarget = (Input)targetItem;

            // Columns are added to the target in source order, and each one is added before its
            // own contents are copied into it recursively.
            foreach (var item in inputColumns)
            {
                var newItem = duplicateMapping[item];
                strongTarget.inputColumns.Add((InputColumn)newItem);
                item.DuplicateInto(newItem, duplicateMapping);
            }
        }
        /// <inheritdoc/>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A husk is an empty Input that keeps only the XML property and element names; columns
            // are filled in later by DuplicateInto.
            var result = new Input(parentItem);
            result.XmlMapping.PropertyName = XmlMapping.PropertyName;
            result.XmlMapping.XmlElementName = XmlMapping.XmlElementName;
            return result;
        }
        /// <summary>
        /// Maps a path that could be specified in an xpath to its reflection information
        /// </summary>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Paths are split on "/". "inputColumns" returns the property,
            // "inputColumns/inputColumn" returns the InputColumn type, and
            // "inputColumns/inputColumn/x" hands "x" to InputColumn. Any other path, including
            // "inputColumns/other", falls through to the base class. A null input throws.
            int index = input.IndexOf("/", System.StringComparison.Ordinal);
            if (index < 0)
            {
                if ("inputColumns" == input) {return typeof (Input).GetProperty("inputColumns");}
            }
            else
            {
                string s = input.Substring(0, index);
                string remain = input.Substring(index + 1);
                if ("inputColumns" == s)
                {
                    int index1 = remain.IndexOf("/", System.StringComparison.Ordinal);
                    if (index1 < 0)
                    {
                        if ("inputColumn" == remain) {return typeof (InputColumn);}
                    }
                    else
                    {
                        s = remain.Substring(0, index1);
                        remain = remain.Substring(index1 + 1);
                        if ("inputColumn" == s) {return InputColumn.GetReflectionInfoFromXmlParsePath(remain);}
                    }
                }
            }
            return Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputBase.GetReflectionInfoFromXmlParsePath(input);

        }
        /// <summary>
        /// Get the list of potential classes that could hold Input
        /// </summary>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public new static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // Only Component.inputs is listed as a property that can hold an Input.
            return new List<PropertyInfo>(){typeof(Ixvatro.Biml.SsisEmitter.Model.Dataflow.Component).GetProperty("inputs")};

        }
        /// <inheritdoc/>
        public override bool StructureEquals(
                object value)
        {
            // Null values and non-Input values compare as unequal.
            var strValue = value as Input;
            if(strValue == null)
            {
                return false;
            }
            return StructureEquals(strValue);
        }
        private bool StructureEquals(
                Input value)
        {
            if(!base.StructureEquals(value))
            {
                return false;
            }

            // Lists of different lengths differ at once. Otherwise pairs are compared by index:
            // identical references pass, a null on this side against a different value fails, and
            // any other pair is compared structurally.
            if(inputColumns.Count != value.inputColumns.Count)
            {
                return false;
            }
            for(int i = 0; i < inputColumns.Count; ++i)
            {
                if(inputColumns[i] != value.inputColumns[i])
                {
                    if(inputColumns[i] == null || !inputColumns[i].StructureEquals(value.inputColumns[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        public new static string FriendlyTypeNameStatic { get { return "Input"; } }
        /// <summary>
        /// The user friendly name of this type.
        /// </summary>
        [
            EditorBrowsable(EditorBrowsableState.Advanced),
            Browsable(false),
        ]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }
        /// <inheritdoc/>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // Base results come first, then those of each input column in list order.
            var result = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            result.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (var defdItem in inputColumns)
            {
                result.AddRange(defdItem.GetAllItemsReferencedByDefinedSuccessors());
            }
            return result;
        }

        /// <inheritdoc/>
        protected override void ParseChild(
                XElement child,
                ParserContext context)
        {
            // Only a wrapper element named "inputColumns" in the default namespace is handled
            // here; any other child goes to the base parser.
            if (child.Name == XName.Get("inputColumns", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The index counts only matched elements. For example, children inputColumn, foo,
                // inputColumn get indexes 0 and 1, and foo is skipped silently.
                int inputColumnIndex = 0;
                foreach (var inputColumn in child.Elements())
                {
                    if (inputColumn.Name == XName.Get("inputColumn", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        var newNode = new InputColumn(this);
                        newNode.BimlFile = context.BimlFile;
                        newNode.XmlMapping.Index = inputColumnIndex++;
                        newNode.XmlMapping.PropertyName = "inputColumns";
                        newNode.XmlMapping.FlowFile = context.BimlFile;
                        newNode.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        // The sub-context pairs the XML element with its new node so that nested
                        // parsing attaches to that column.
                        var childContext = context.CreateSubContext(inputColumn, newNode);

                        // Each column is fully parsed before it is added to the collection.
                        newNode.ParseInto(childContext);
                        inputColumns.Add(newNode);
                    }
                }
            }
            else
            {
                base.ParseChild(child, context);
            }
        }

        /// <summary>
        /// Get the default value of the given property. Note that property value may be the same as the default value,
        /// and this only gives an indication of how the default value was computed at the time of the construction of the node.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        public new static object GetDefaultValue(string propertyName)
        {
            // Input defines no defaults of its own; every property name is resolved by
            // InputOutputBase.
            return Ixvatro.Biml.SsisEmitter.Model.Dataflow.InputOutputBase.GetDefaultValue(propertyName);
        }
        /// <summary>
        /// Get the default value of the given property. Note that property value may be the same as the default value,
        /// and this only gives an indication of how the default value was computed at the time of the construction of the node.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // A null result throws when T is a value type, and a value of another type throws
            // InvalidCastException.
            return (T)GetDefaultValue(propertyName);
        }
        /// <summary>
        /// Emits the Biml fragment representing this item.
        /// </summary>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        public override void GetBimlFragment(
                CulturedStringBuilder builder,
                int indentCount,
                bool includeDefaultNamespace)
        {
            // The opening tag and attributes are always written. When no child nodes exist, the
            // tag self-closes, as in "<input Name=\"In\" />".
            var elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            GetBimlAttributeFragment(builder);
            if(includeDefaultNamespace)
            {
                // The namespace is declared only at the requested level; nested columns are always
                // written with false.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            if(!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", elementName);
        }
        /// <summary>
        /// Write the child element Xml fragment of this item.
        /// </summary>
        /// <returns>Whether any child elements are written.</returns>
        [
            EditorBrowsable(EditorBrowsableState.Advanced)
        ]
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children come first. The wrapper element is written only when at least one
            // column exists, so an empty list leaves no empty "<inputColumns>" tag.
            bool result = base.GetBimlChildFragment(builder, indentCount);
            if(inputColumns.Count > 0)
            {
                result = true;
                builder.AppendLine(indentCount, "<inputColumns>");
                foreach (var item in inputColumns)
            {
                    item.GetBimlFragment(builder, indentCount+1, false);

                }
                builder.AppendLine(indentCount, "</inputColumns>");
            }
            return result;
        }
        ///<summary>
        /// Returns true if this node has any child nodes that should be output on Biml export and false otherwise.
        ///</summary>
        protected override bool HasAnyBimlChildNodes()
        {
            // This must match GetBimlChildFragment; otherwise GetBimlFragment could write an open
            // tag with no children, or self-close a node that has children.
            return inputColumns.Count > 0 || base.HasAnyBimlChildNodes();
        }
    }
}
