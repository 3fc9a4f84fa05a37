using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
using System;
using System.Data;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Runtime;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Xml.Support;
using Ixvatro.Utility.Tuples;
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// Variables are strongly typed bits of user-defined variables used in containers.
    /// </summary>
    public abstract class Variable : PropertyProvider, IVariable
    {
        #region Properties
        /// <summary>
        /// The fully-qualified name of the Variable.
        /// </summary>
        public string QualifiedName
        {
            // The Namespace property's value and the name are joined with "::", for example "User"
            // and "Counter" give "User::Counter". Formatting uses the invariant culture so the
            // result does not vary with the current culture. A missing Namespace property is not
            // handled here.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}::{1}", GetPropertyByName("Namespace").Value, Name); }
        }

        private VariableValue _variableValue;
        /// <summary>
        /// The setter changes nothing while the node is read-only, unless the read-only override is
        /// set. With change infrastructure disabled, it stores the value without retagging or
        /// notifying. Assigning the same instance is a no-op. Any other assignment tags the new
        /// value as "VariableValue", raises the change locally and forwards it to the notification
        /// target.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}VariableValue", default(PropertyRole), SchemaType.Mixed, false)]
        public VariableValue VariableValue { get { return _variableValue; } set { if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)) { if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) { _variableValue = value; } else if (!ReferenceEquals(_variableValue, value)) { var __oldValue = _variableValue; _variableValue = value; if (_variableValue != null) { _variableValue.XmlMapping.PropertyName = "VariableValue"; } VulcanOnPropertyChanged("VariableValue", __oldValue, _variableValue); if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("VariableValue")); } } } }

        #endregion

        #region Construction
        /// <summary>
        /// Nothing needs creating at construction, because VariableValue starts as null and is
        /// assigned by parsing or by the setter.
        /// </summary>
        protected Variable(IFrameworkItem parentItem) : base(parentItem) { InitializeAstNode(); }

        /// <summary>
        /// Creates an instance of the IVariable based on the context version.
        /// </summary>
        /// <param name="parentItem">The parent node of the variable.</param>
        /// <param name="context">The context this item belongs to.</param>
        /// <param name="element">The xml element used to build this instance.</param>
        /// <returns>An instance of variable.</returns>
        /// <exception cref="ArgumentException"/>
        public static IVariable CreateVariable(IFrameworkItem parentItem, object context, XElement element)
        {
            // Only the context's SSIS version selects the type; the element is not read here.
            return CreateVariable(parentItem, context);
        }

        /// <summary>
        /// Creates an instance of the IVariable based on the context version.
        /// </summary>
        /// <param name="parentItem">The parent node of the variable.</param>
        /// <param name="context">The context this item belongs to.</param>
        /// <returns>An instance of Variable.</returns>
        /// <exception cref="ArgumentException"/>
        public static IVariable CreateVariable(IFrameworkItem parentItem, object context)
        {
            IR.Context typedContext = context as IR.Context;

            // A null context or one of another type throws ArgumentException that names the type
            // received, or "Null".
            if (typedContext == null)
                throw new ArgumentException(string.Format("{0} is an invalid context. Expected {1}", context == null ? "Null" : context.GetType().FullName, typeof(IR.Context).FullName), "context");

            // Every version before 2012 gets the 2008 variant, and 2012 and later get the 2012
            // variant.
            if (typedContext.SsisVersion < Languages.Biml.Platform.SsisVersion.Ssis2012)
                return new Variable2008(parentItem);

            return new Variable2012(parentItem);
        }

        /// <summary>
        /// The keys must match the attribute local names exactly, because emission compares by
        /// name. The boolean defaults are converted for the given version, so they match values
        /// written in that version's form.
        /// </summary>
        protected void PopulateDefaultValues(Ixvatro.Languages.Biml.Platform.SsisVersion ssisVersion)
        {
            DefaultValues.Add("Description", string.Empty);
            DefaultValues.Add("EvaluateAsExpression", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("Expression", string.Empty);
            DefaultValues.Add("RaiseChangedEvent", Utility.ConvertValue(false, ssisVersion));
            DefaultValues.Add("ReadOnly", Utility.ConvertValue(false, ssisVersion));
        }
        #endregion

        #region FW-generated methods

        #region GetPropertyValue method related methods

        /// <summary>
        /// Method to retrieve the value of a property on the object by name. For
        /// use by infrastructure that has no other way of binding to properties.
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve.</param>
        /// <returns>Value of the property. Cast to retrieve complex objects.</returns>
        /// <remarks>Not all property names are recognized by this method. If a property is
        /// unrecognized, the base implementation is called.</remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only "VariableValue" is answered here; every other name goes to the base.
            if (propertyName == "VariableValue")
                return VariableValue;

            return base.GetPropertyValue(propertyName);
        }

        #endregion

        #region Copy / Merge methods

        /// <summary>
        /// Not supported, as the parent language is not interactive.
        /// </summary>
        /// <param name="frameworkItem">the item to copy from.</param>
        /// <param name="unboundReferences">the current table of unbound references.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>
        /// Not supported, as the parent language is not interactive.
        /// </summary>
        /// <param name="frameworkItem">the node to merge into the node.</param>
        /// <param name="unboundReferences">the current table of unbound references.</param>
        /// <param name="mergeBoundXObjects">indicates whether bound AST nodes should also be merged or simply referenced.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        #endregion

        #region Incremental emit methods

        /// <summary>
        /// Incremental emission is not supported, so both emit-for-change methods always throw.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        #endregion

        #region FW node initialization methods.

        private void InitializeAstNode()
        {
        }

        #endregion
        #endregion

        #region Orphan handling

        /// <summary>
        /// Get the list of all nodes that are subordinate to the current node,
        /// i.e., all the children of this node.
        /// </summary>
        /// <returns>child nodes. never null</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> returnList = new VulcanCollection<IFrameworkItem>();
            returnList.AddRange(base.DefinedAstNodes());
            // The VariableValue is a child only while it is set. A null value adds nothing beyond
            // the base children.
            if (_variableValue != null)
                returnList.Add(_variableValue);
            return returnList;
        }

        #endregion

        #region XML serialization & deserialization methods

        #region Node name calculation

        /// <summary>
        /// Get the local name of the element in the XSD that this object represents.
        /// </summary>
        /// <returns>The element name.</returns>
        public override string GetSchemaLocalName()
        {
            // The DTS:Variable element name is used only when the parent has placed this node in a
            // "Variables" property. It therefore depends on the parent setting
            // XmlMapping.PropertyName before emission.
            if (XmlMapping.PropertyName == "Variables")
                return "DTS:Variable";
            else
                return base.GetSchemaLocalName();
        }

        #endregion

        #region Child node parsing

        /// <summary>
        /// This method is used to assign to the correct property of the current object a 
        /// handler for XML child nodes.
        /// </summary>
        /// <param name="child">child XML element to be processed.</param>
        /// <param name="context">the current parsing context.</param>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only a VariableValue element in the DTS namespace is handled here; every other child
            // goes to the base. A second such element replaces the first through the setter, so
            // the last one parsed wins.
            if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}VariableValue"))
            {
                VariableValue newNode = new VariableValue(this);
                newNode.BimlFile = context.BimlFile;
                newNode.XmlMapping.XmlElementName = "{www.microsoft.com/SqlServer/Dts}VariableValue";
                // The mapping and file are set before parsing and assignment. This way the setter
                // and the child's own parsing both already see this node's property name and
                // source file.
                newNode.XmlMapping.PropertyName = "VariableValue";
                newNode.XmlMapping.FlowFile = context.BimlFile;
                newNode.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                
                // The child is parsed completely in its own sub-context before it is attached, so
                // listeners never see a half-parsed value.
                ParserContext childContext = context.CreateSubContext(child, newNode);
                newNode.ParseInto(childContext);
                this.VariableValue = newNode;
            }
            else
                base.ParseChild(child, context);
        }

        #endregion

        #endregion

        #region Binding support method

        /// <summary>
        /// Return the list of scope boundaries for this node to create its 
        /// own child scope in the symbol table for use when binding its children.
        /// </summary>
        /// <returns>list of scope boundaries. Empty list if it has none.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        #endregion

        #region Duplicate

        /// <summary>
        /// Not supported on this abstract type; derived types provide duplication.
        /// </summary>
        /// <returns>Never returns.</returns>
        public override IFrameworkItem Duplicate()
        {
            // This abstract type has no husk of its own, so every Duplicate overload throws.
            // Concrete types must override them.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Not supported on this abstract type; derived types provide duplication.
        /// </summary>
        /// <param name="duplicateMapping">Dictionary of source to duplicate references.</param>
        /// <returns>Never returns.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Not supported on this abstract type; derived types provide duplication.
        /// </summary>
        /// <param name="parentItem">Parent for duplicate.</param>
        /// <returns>Never returns.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Not supported on this abstract type; derived types provide duplication.
        /// </summary>
        /// <param name="parentItem">Parent for duplicate.</param>
        /// <param name="duplicateMapping">Dictionary of source to duplicate references.</param>
        /// <returns>Never returns.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Duplicate the passed node into the target node. For use by
        /// subclasses to first duplicate their parent class and 
        /// then their properties.
        /// </summary>
        /// <param name="targetItem">target for the duplicate.</param>
        /// <param name="duplicateMapping">mapping from source to duplicate references.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            #region Validate Parameters

            // The target must be a Variable. A null or foreign target throws ArgumentException
            // before VariableValue is touched.
            if (targetItem == null || !typeof(Variable).IsAssignableFrom(targetItem.GetType()))
                throw new ArgumentException("Provided target node is not of the correct type.");

            #endregion

            Variable targetTypedItem = (Variable)targetItem;
            
            #region Duplicate VariableValue singleton.
            // A null value is carried over as null. A value that has an entry in the mapping is
            // replaced by its husk, which is then filled. A value with no entry is shared: the
            // target points at the same VariableValue instance and no copy is made.
            if (VariableValue == null)
                targetTypedItem.VariableValue = null;
            else
            {
                if (duplicateMapping.ContainsKey(VariableValue))
                {
                    targetTypedItem.VariableValue = (VariableValue)duplicateMapping[VariableValue];
                    VariableValue.DuplicateInto(duplicateMapping[VariableValue], duplicateMapping);
                }
                else
                    targetTypedItem.VariableValue = VariableValue;
            }
            #endregion
        }

        #endregion

        #region Duplicate Methods

        /// <summary>
        /// Not supported on this abstract type; derived types create their own husks.
        /// </summary>
        /// <param name="parentItem">Parent for the duplicate.</param>
        /// <returns>Never returns.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        #endregion

        #region parse / reflection methods

        /// <summary>
        /// Returns the reflection info of the property bound to the given XML parse path.
        /// </summary>
        /// <param name="input">The parse path to resolve.</param>
        /// <returns>The matching property info, or the result of the base type.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Resolve locally, otherwise call into the base method.
            int slashIndex = input.IndexOf("/", StringComparison.Ordinal);
            if (slashIndex < 0)
            {
                if (input == "{www.microsoft.com/SqlServer/Dts}VariableValue")
                    return typeof(Variable).GetProperty("VariableValue");
            }
            else
            {
                string firstElement = input.Substring(0, slashIndex);
                string restOfPath = input.Substring(slashIndex + 1);

                if (firstElement == "{www.microsoft.com/SqlServer/Dts}VariableValue")
                    return VariableValue.GetReflectionInfoFromXmlParsePath(restOfPath);
            }
            return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Returns the properties that may hold this type as a child.
        /// </summary>
        /// <returns>The potential parent properties.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // A variable can be held by the Variables property of either Executable or
            // Executable2012.
            return new List<PropertyInfo> { typeof(Executable).GetProperty("Variables"), typeof(Executable2012).GetProperty("Variables")};
        }

        #endregion

        #region StructureEquals methods

        /// <summary>
        /// Compares an objects structure to this object. This should also be done
        /// recursively along all child nodes.
        /// </summary>
        /// <param name="value">object to compare structure against.</param>
        /// <returns>indicates whether the structure of the two objects are equal.</returns>
        public override bool StructureEquals(object value)
        {
            Variable typedValue = value as Variable;
            // A null or non-Variable value returns false. Any subtype passes the cast and is
            // compared on the shared parts.
            return typedValue != null && StructureEquals((Variable)value);
        }

        private bool StructureEquals(Variable value)
        {
            if (!base.StructureEquals(value))
                return false;

            #region VariableValue
            // The same instance, or null on both sides, counts as equal. A null on this side only
            // makes the result false.
            if (!ReferenceEquals(VariableValue, value.VariableValue))
            {
                if (ReferenceEquals(VariableValue, null) || !VariableValue.StructureEquals(value.VariableValue))
                    return false;
            }
            #endregion

            return true;
        }

        #endregion

        #region Friendly name methods

        /// <summary>
        /// A transient description of a type of the object
        /// </summary>
        public static string FriendlyTypeNameStatic { get { return "Variable"; } }

        /// <summary>
        /// A transient description of the type of the object
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }

        #endregion

        #region ItemsReferenced methods

        /// <summary>
        /// Return a list of all the references made out from this object and its children.
        /// </summary>
        /// <returns>List of all references in tuple form.</returns>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var list = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            list.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            #region VariableValue
            // The base references come first. VariableValue adds its references only when it is
            // present.
            if (VariableValue != null)
            {
				list.AddRange(VariableValue.GetAllItemsReferencedByDefinedSuccessors());
            }
            #endregion

            return list;
        }

        #endregion

        #region Default Values Method Section

        /// <summary>
        /// Returns the default value for the property.
        /// </summary>
        /// <param name="propertyName">The property to return the default value for.</param>
        /// <returns>The default value for a given property. Null if none exists.</returns>
        public new static object GetDefaultValue(string propertyName)
        {
            return PropertyProvider.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Returns the specific default value for the property.
        /// </summary>
        /// <param name="propertyName">The property to return the default value for.</param>
        /// <typeparam name="T">The type to be returned.</typeparam>
        /// <returns>The default value for a given property. Null if none exists.</returns>
        public new static T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }

        #endregion

        #region Code emission region

        #region Emit fragment generation

        /// <summary>
        /// Get the Xml fragment for the current Variable.
        /// </summary>
        /// <param name="builder">the StringBuilder to populate.</param>
        /// <param name="indentCount">number of indents to apply.</param>
        /// <param name="includeDefaultNamespace">indicates whether the BIML default namespace should be applied to the parent node.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", elementName);
        }

        /// <summary>
        /// Gets the Xml child fragment for the current Variable. Do not 
        /// use the AppendLine method - doing so will append the indent 
        /// count spaces to the start of the fragment - and the indent 
        /// may not be present.
        /// </summary>
        /// <param name="builder">the StringBuilder to populate.</param>
        /// <param name="indentCount">number of indents to apply.</param>
        /// <returns>Whether any child fragment was written to string builder. If no fragments are 
        /// written - avoids unnessesary new lines in fragment.</returns>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base children are written first and VariableValue last. The result is true if
            // either wrote anything.
            var anyFragmentsWritten = base.GetBimlChildFragment(builder, indentCount);

            #region VariableValue
            if (VariableValue != null)
            {
                anyFragmentsWritten = true;
                // The VariableValue is written without the default namespace, because only the
                // outermost element carries it.
                VariableValue.GetBimlFragment(builder, indentCount, false);
            }
            #endregion

            return anyFragmentsWritten;
        }

        /// <summary>
        /// Indicates whether any child fragments will be created - avoids unnessesary 
        /// new lines, when no child fragment exists.
        /// </summary>
        /// <returns>Whether any child node exists.</returns>
        protected override bool HasAnyBimlChildNodes()
        {
            // This must stay in step with GetBimlChildFragment. If it reports children that are
            // then not written, the element is emitted as an empty start and end pair instead of a
            // self-closing element.
            return VariableValue != null ||
                base.HasAnyBimlChildNodes();
        }
        #endregion

        #endregion

        #region Explicit interface implementation methods
        
        /// <summary>
        /// The explicit interface member only forwards to the base implementation.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            base.ForceNotifyPropertyChanged(propertyName);
        }
        #endregion
    }
}
