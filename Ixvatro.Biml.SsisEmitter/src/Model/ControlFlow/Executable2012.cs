/*
 * Models an SSIS 2012 control-flow executable as a framework AST node that owns three child
 * collections: DTS properties, variables and event handlers. Parsing fills them:
 * ParseNameValueMapping turns element attributes into DtsProperty items, and ParseChild builds
 * variables and event handlers from nested wrapper elements. GetBimlFragment writes them back out
 * as XML text, most properties as DTS-prefixed attributes and the names in PropertiesToOverride as
 * child elements. Collection changes stamp the new items and are forwarded through the
 * change-notification target. Duplication, structural comparison and reference gathering each run
 * the Executable base step first and then walk the same collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.User;
using Ixvatro.Utility.Xml;
namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    public class Executable2012 : Executable
    {
        /// <summary>
        /// Backing stores for the three collections. InitializeAstNode creates them with this node
        /// as parent and the matching property name, and no other member of this class reassigns
        /// them.
        /// </summary>
        private VulcanCollection<DtsProperty> _properties;
        private VulcanCollection<Variable> _variables;
        private VulcanCollection<IEventHandler> _eventHandlers;

        public Executable2012(IFrameworkItem parentItem) : base(parentItem)
        {
            // The collections are created first so they exist before defaults are loaded.
            // PopulateDefaultValues then fills the 2012 defaults, which GetBimlAttributeFragment
            // compares against to drop attributes that equal their default.
            InitializeAstNode();
            PopulateDefaultValues(SsisVersion.Ssis2012);
            PopulateOverrideProperties();
        }

        private void PopulateOverrideProperties()
        {
            // Names listed here bypass attribute output: GetBimlAttributeFragment skips them and
            // GetBimlChildFragment writes them as child elements instead.
            PropertiesToOverride.Add("ExecValueVariable");
        }
        [AstXNameBindingAttribute(@"{www.microsoft.com/SqlServer/Dts}", PropertyRole.Normal, SchemaType.None, true)]
        [AstXNameBindingAttribute(@"{www.microsoft.com/SqlServer/Dts}Property", PropertyRole.Normal, SchemaType.Element, true)]
        public override VulcanCollection<DtsProperty> Properties => _properties;
        [AstXNameBindingAttribute(@"{www.microsoft.com/SqlServer/Dts}Variable", PropertyRole.Normal, SchemaType.Attribute, true)]
        public override VulcanCollection<Variable> Variables => _variables;
        [AstXNameBindingAttribute(@"{www.microsoft.com/SqlServer/Dts}EventHandler", PropertyRole.Normal, SchemaType.Attribute, true)]
        public override VulcanCollection<IEventHandler> EventHandlers => _eventHandlers;
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Properties")
                return this.Properties;
            if (propertyName == "Variables")
                return Variables;
            if (propertyName == "EventHandlers")
                return EventHandlers;

            return base.GetPropertyValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "Properties")
                _properties_CollectionChanged(sender, e);
            if (propertyName == "Variables")
                _variables_CollectionChanged(sender, e);
            if (propertyName == "EventHandlers")
                _eventHandlers_CollectionChanged(sender, e);

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace carry new items; for Remove and Reset NewItems is null, so
            // iterating it without this check would throw. Each added item is stamped with the
            // collection name so its XML mapping records which collection holds it.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (DtsProperty item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "Properties";
                }
            }

            // Raises the node's own notification before forwarding to the optional target, which
            // receives this node as sender rather than the collection.
            VulcanOnCollectionPropertyChanged("Properties", e);
            if (PropertyChangeNotificationTarget != null)
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
        }
        private void _variables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (Variable item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "Variables";
                }
            }

            VulcanOnCollectionPropertyChanged("Variables", e);
            if (PropertyChangeNotificationTarget != null)
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Variables", e);
        }
        /// <summary>
        /// Event handlers get no PropertyName stamp here; ParseChild sets it when it builds them.
        /// </summary>
        private void _eventHandlers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            VulcanOnCollectionPropertyChanged("EventHandlers", e);
            if (PropertyChangeNotificationTarget != null)
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "EventHandlers", e);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Always throws, as does MergeFrom below; in this class the Duplicate methods are the
            // way to clone a node.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        
        private void InitializeAstNode()
        {
            _properties = new VulcanCollection<DtsProperty>() { ParentItem = this, PropertyName = "Properties" };
            _variables = new VulcanCollection<Variable>() { ParentItem = this, PropertyName = "Variables" };
            _eventHandlers = new VulcanCollection<IEventHandler>() { ParentItem = this, PropertyName = "EventHandlers" };
        }
        
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Builds a new list on each call: base nodes first, then properties, variables and
            // event handlers in collection order. Example: one base node, two properties and one
            // variable yield four items in that sequence.
            var definedAstNodes = new VulcanCollection<IFrameworkItem>();
             
            // Include the properties of the base class.
            definedAstNodes.AddRange(base.DefinedAstNodes());
            
            // The fields are still null while the base constructor runs, before InitializeAstNode
            // assigns them, hence the null checks.
            if (_properties != null)
            {
                foreach (var item in _properties)
                {
                    definedAstNodes.Add(item);
                }
            }

            if (_variables != null)
            {
                foreach (var item in _variables)
                {
                    definedAstNodes.Add(item);
                }
            }

            if (_eventHandlers != null)
            {
                foreach (var item in _eventHandlers)
                {
                    definedAstNodes.Add(item);
                }
            }
        
            return definedAstNodes;
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // This node exposes exactly one binding scope, the one held in ScopeBoundary.
            return new List<IScopeBoundary>() {ScopeBoundary};
        }

        public override IFrameworkItem Duplicate()
        {
            // The first three Duplicate overloads all lead to the two-argument form, defaulting to
            // the current parent and a new empty mapping.
            return Duplicate(ParentItem);
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {       
            // Fills duplicateMapping with source-to-copy pairs. The lookups below need an entry
            // for this node, and the Dictionary indexer throws KeyNotFoundException if none was
            // added.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base contents are copied first; the type check afterwards guards the casts below.
            base.DuplicateInto(targetItem, duplicateMapping);
            
            if (targetItem == null || !typeof(Executable2012).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            
            var targetAst = (Executable2012) targetItem;

            foreach (var item in Properties)
            {
                // Each child's copy must already be in duplicateMapping. It is added to the target
                // collection and then filled from the source child, recursing through that child's
                // own DuplicateInto.
                IFrameworkItem newItem = duplicateMapping[item];
                targetAst.Properties.Add((DtsProperty)newItem);
                item.DuplicateInto(newItem, duplicateMapping);
            }

            foreach (var item in Variables)
            {
                IFrameworkItem newItem = duplicateMapping[item];
                targetAst.Variables.Add((Variable)newItem);
                item.DuplicateInto(newItem, duplicateMapping);
            }

            foreach (var item in EventHandlers)
            {
                IFrameworkItem newItem = duplicateMapping[item];
                targetAst.EventHandlers.Add((IEventHandler)newItem);
                item.DuplicateInto(newItem, duplicateMapping);
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of the same type under the new parent and copies only the XML
            // mapping's property and element names; DuplicateInto fills the collections later.
            var node = new Executable2012(parentItem);

            node.XmlMapping.PropertyName = XmlMapping.PropertyName;
            node.XmlMapping.XmlElementName = XmlMapping.XmlElementName;
          
            return node;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Ordinal search for the first slash: the part before it selects a collection, the
            // rest is a path inside it. Example: "Variables" has no slash and returns the
            // Variables PropertyInfo, while "Properties/Name" has the key "Properties", matches
            // nothing below and falls through to Executable.
            int separatorIndex = input.IndexOf("/", StringComparison.Ordinal);

            if (separatorIndex < 0)
            {
                if (input == "Properties")
                {
                    return typeof(Executable2012).GetProperty("Properties");
                }
                if (input == "Variables")
                {
                    return typeof(Executable2012).GetProperty("Variables");
                }
                if (input == "EventHandlers")
                {
                    return typeof(Executable2012).GetProperty("EventHandlers");
                }
            }
            else
            {
                string key = input.Substring(0, separatorIndex);
                string path = input.Substring(separatorIndex + 1);
                
                // Only the Variables branch goes further: the remainder is split again at its
                // first slash, a bare element name returns the Variable type, and a longer path is
                // resolved by Variable itself.
                if (key == "Variables")
                {
                    int innerSeparatorIndex = path.IndexOf("/", StringComparison.Ordinal);
    
                    if (innerSeparatorIndex < 0)
                    {
                        if (path == "{www.microsoft.com/SqlServer/Dts}Variable")
                        {
                            return typeof(Variable);
                        }
                    }
                    else
                    {
                        key = path.Substring(0, innerSeparatorIndex);
                        path = path.Substring(innerSeparatorIndex + 1);
                        if (key == "{www.microsoft.com/SqlServer/Dts}Variable")
                        {
                            return Variable.GetReflectionInfoFromXmlParsePath(path);
                        }
                    }
                }
            }           
        
            // Any input not matched above, unknown single names included, goes to the Executable
            // base resolver.
            return Executable.GetReflectionInfoFromXmlParsePath(input);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            var parentProperties = new List<PropertyInfo>();
  
            return parentProperties;
        }
        
        public override bool StructureEquals(object value)
        {
            // Null or any object that is not an Executable2012 yields false; instances of
            // subclasses still get compared.
            var item = value as Executable2012;

            return item != null && StructureEquals(item);
        }
        
        private bool StructureEquals(Executable2012 value)
        {
            // Compares the base first, then each collection by count and then by position. Order
            // therefore matters: the same properties in a different order compare unequal.
            if (!base.StructureEquals(value))
            {
                return false;
            }
            
            if (Properties.Count != value.Properties.Count)
            {
                return false;
            }

            for (int index = 0; index < Properties.Count; index++)
            {
                // Handle null references on either side of the comparison.
                if (!ReferenceEquals(Properties[index], value.Properties[index]))
                {
                    // Reaching this point means the entries are different references. A null on
                    // the left fails, otherwise the element's own StructureEquals decides.
                    if (Properties[index] == null || !Properties[index].StructureEquals(value.Properties[index]))
                    {
                        return false;
                    }
                }
            }            
            
            if (Variables.Count != value.Variables.Count)
            {
                return false;
            }

            for (int index = 0; index < Variables.Count; index++)
            {
                // Handle null references on either side of the comparison.
                if (!ReferenceEquals(Variables[index], value.Variables[index]))
                {
                    if (Variables[index] == null || !Variables[index].StructureEquals(value.Variables[index]))
                    {
                        return false;
                    }
                }
            }            
            
            if (EventHandlers.Count != value.EventHandlers.Count)
            {
                return false;
            }

            for (int index = 0; index < EventHandlers.Count; index++)
            {
                // Event handlers are compared by reference alone; StructureEquals is not called on
                // them.
                if (!ReferenceEquals(EventHandlers[index], value.EventHandlers[index]))
                {
                    return false;
                } 
            }            
            
            return true;
        }

        /// <summary>
        /// Static so the name can be read without an instance; the instance override below returns
        /// the same string.
        /// </summary>
        public static string FriendlyTypeNameStatic => "Executable2012";

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;

        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // Gathers the base references first, then those of each property and each variable, in
            // that order.
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> result = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            result.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            foreach (var item in Properties)
            {
                result.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            foreach (var item in Variables)
            {
                result.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            return result;
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only wrapper elements named EventHandlers or Variables in the language's default
            // namespace are handled here; every other child goes to the base parser.
            if (child.Name == XName.Get("EventHandlers", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The running index gives each handler's position among the handlers parsed, not
                // among all child elements; grandchildren with other names are skipped.
                int index = 0;
                foreach (XElement grandChild in child.Elements())
                {
                    if (grandChild.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}EventHandler"))
                    {
                        var item = EventHandler.CreateEventHandler(this, context.ContextParameter, grandChild);

                        // Mapping, file and tracking settings are applied before ParseInto, and
                        // the item joins EventHandlers only after its own parse has finished.
                        item.BimlFile = context.BimlFile;
                        item.XmlMapping.Index = index++;
                        item.XmlMapping.PropertyName = "EventHandlers";
                        item.XmlMapping.FlowFile = context.BimlFile;
                        item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        
                        var childContext = context.CreateSubContext(grandChild, item);
                        item.ParseInto(childContext);
                        EventHandlers.Add(item);
                    }                    
                }
            }
            else if (child.Name == XName.Get("Variables", context.LanguageSettings.DefaultXmlNamespace))
            {
                // Only matched Variable elements advance the index. Example: grandchildren
                // Variable, Other, Variable get indices 0 and 1, and Other is ignored.
                int index = 0;
                foreach (XElement grandChild in child.Elements())
                {
                    if (grandChild.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}Variable"))
                    {
                        var item = Variable.CreateVariable(this, context.ContextParameter, grandChild);

                        item.BimlFile = context.BimlFile;
                        item.XmlMapping.Index = index++;
                        item.XmlMapping.PropertyName = "Variables";
                        item.XmlMapping.FlowFile = context.BimlFile;
                        item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        
                        var childContext = context.CreateSubContext(grandChild, item);
                        item.ParseInto(childContext);
                        // The result of CreateVariable is cast before adding; an item of any other
                        // type would throw InvalidCastException here.
                        Variables.Add((Variable)item);
                    }                    
                }
            }
            else 
            {
                base.ParseChild(child, context);
            }
        }
        
        protected override void ParseNameValueMapping(XElement element)
        {
            // Every attribute becomes a DtsProperty named by its local name, with the namespace
            // dropped. Two attributes with the same local name under different namespaces
            // therefore add two entries with the same Name.
            foreach (var attribute in element.Attributes())
            {
                var item = new DtsProperty(this);

                item.Name = attribute.Name.LocalName;
                item.Value = attribute.Value.ToString();
                
                this.Properties.Add(item);
            }
        }

        #region Default values

        public static object GetDefaultValue(string propertyName)
        {
            
            // Adds no 2012-specific defaults; every lookup is answered by Executable.
            return Executable.GetDefaultValue(propertyName);
        }
        
        public static T GetDefaultValue<T>(string propertyName)
        {
            // Unboxing cast: it throws InvalidCastException if the stored value has another type,
            // and NullReferenceException on a null result when T is a value type.
            return (T)GetDefaultValue(propertyName);
        }

        #endregion

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Writes the opening tag, the attributes and the optional default namespace, then
            // either closes an empty element or writes the children one level deeper. Example: at
            // indentCount 2 with variables present, the open and close tags sit at level 2 and the
            // Variables wrapper at level 3.
            string schemaLocalName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", schemaLocalName); 
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(@" xmlns=""http://schemas.vendor.example/SsisEmitter.xsd""");
            }

            // HasAnyBimlChildNodes counts variables, event handlers and base children; when it is
            // false the element is written self-closing.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            
            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            foreach (var item in Properties)
            {
                // Null entries and override names are skipped. Example: with a default of "0" for
                // a property A, A="0" is omitted and A="5" is written as DTS:A="5", with the value
                // escaped for attribute use. The default check uses ordinal, case-sensitive string
                // equality.
                if (item != null && !PropertiesToOverride.Contains(item.Name))
                {
                    string defaultValue;
                    if (DefaultValues != null && DefaultValues.Count > 0 && DefaultValues.TryGetValue(item.Name, out defaultValue) && defaultValue == item.Value.ToString())
                    {
                        continue;
                    }
                    builder.Append(@" DTS:{0}=""{1}""", item.Name, UnencodedXml.EscapeXmlAttribute(item.Value));
                }
            }
        }
        
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children come first, then the override properties, the Variables wrapper and
            // the EventHandlers wrapper. The result is true if the base or either wrapper wrote
            // output.
            bool bProcessed = base.GetBimlChildFragment(builder, indentCount);

            foreach (DtsProperty item in Properties)
            {
                // Properties named in PropertiesToOverride are written as elements at the current
                // indent, not as attributes.
                if (PropertiesToOverride.Contains(item.Name))
                {
                    item.GetBimlFragment(builder, indentCount, false);
                }
            }

            // Each wrapper is emitted only when its collection is non-empty, so empty collections
            // leave no empty wrapper element.
            if (Variables.Count > 0)
            {
                bProcessed = true;
                builder.AppendLine(indentCount, "<DTS:Variables>");
                foreach (Variable item in Variables)
                {
                    item.GetBimlFragment(builder, indentCount + 1, false);
                }

                builder.AppendLine(indentCount, "</DTS:Variables>");
            }

            if (EventHandlers.Count > 0)
            {
                bProcessed = true;
                builder.AppendLine(indentCount, "<DTS:EventHandlers>");
                foreach (IEventHandler item in EventHandlers)
                {
                    item.GetBimlFragment(builder, indentCount + 1, false);
                }

                builder.AppendLine(indentCount, "</DTS:EventHandlers>");
            }

            return bProcessed;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // GetBimlFragment uses this to choose between a self-closing tag and a full element,
            // so it has to agree with what GetBimlChildFragment writes for variables and event
            // handlers.
            return Variables.Count > 0 || EventHandlers.Count > 0 || base.HasAnyBimlChildNodes();
        }
    }
}
